// Stand-in for spine-unity's SkeletonGraphic: a UI graphic holding a skeleton whose AnimationState advances on the frame clock; nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonGraphic : MaskableGraphic, ISkeletonComponent, IAnimationStateComponent
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public string startingAnimation;
        public bool startingLoop;
        public float timeScale = 1f;

        [NonSerialized] private Skeleton skeleton;
        [NonSerialized] private AnimationState state;

        public bool IsValid => skeleton != null;

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return skeleton;
            }
        }

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return state;
            }
        }

        /// <summary>
        /// Builds the skeleton and its state (once, or again with overwrite) with the initial skin
        /// and starting animation.
        /// </summary>
        public void Initialize(bool overwrite)
        {
            if (IsValid && !overwrite)
                return;
            skeleton = null;
            state = null;
            var data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : null;
            if (data == null)
                return;
            skeleton = new Skeleton(data);
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default")
                skeleton.SetSkin(initialSkinName);
            skeleton.SetSlotsToSetupPose();
            state = new AnimationState(data);
            if (!string.IsNullOrEmpty(startingAnimation))
                state.SetAnimation(0, startingAnimation, startingLoop);
        }

        private void Update()
        {
            Update(Time.deltaTime);
        }

        public virtual void Update(float deltaTime)
        {
            Initialize(false);
            // Unlike spine-unity, the state is never applied to the skeleton, so its bones keep
            // their pose.
            if (IsValid)
                state.Update(deltaTime * timeScale);
        }
    }
}
