// Stand-in for spine-unity's SkeletonAnimation: a skeleton whose AnimationState advances on the engine's frame clock; nothing is drawn.
using System;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonAnimation : SkeletonRenderer, IAnimationStateComponent
    {
        public string AnimationName;
        public bool loop;
        public float timeScale = 1f;

        [NonSerialized] private AnimationState state;

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return state;
            }
        }

        public override void Initialize(bool overwrite)
        {
            if (valid && !overwrite)
                return;
            base.Initialize(overwrite);
            state = valid ? new AnimationState(skeleton.Data) : null;
            if (state != null && !string.IsNullOrEmpty(AnimationName))
                state.SetAnimation(0, AnimationName, loop);
        }

        private void Update()
        {
            Update(Time.deltaTime);
        }

        public virtual void Update(float deltaTime)
        {
            // This only advances the state. spine-unity also applies the state to the skeleton and
            // updates world transforms.
            if (valid)
                state.Update(deltaTime * timeScale);
        }
    }
}
