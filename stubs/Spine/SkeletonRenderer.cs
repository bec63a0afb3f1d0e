// Stand-in for spine-unity's SkeletonRenderer: holds the skeleton of a SkeletonDataAsset; nothing is drawn.
using System;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonRenderer : MonoBehaviour, ISkeletonComponent
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;

        [NonSerialized] public Skeleton skeleton;

        public bool valid => skeleton != null;

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return skeleton;
            }
        }

        protected virtual void Awake()
        {
            Initialize(false);
        }

        /// <summary>
        /// Builds the skeleton (once, or again with overwrite) with the initial skin.
        /// </summary>
        public virtual void Initialize(bool overwrite)
        {
            if (valid && !overwrite)
                return;
            skeleton = null;
            var data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : null;
            if (data == null)
                return;
            skeleton = new Skeleton(data);
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default")
                skeleton.SetSkin(initialSkinName);
            skeleton.SetSlotsToSetupPose();
        }

        /// <summary>
        /// Where the mesh would be built; there is no drawing.
        /// </summary>
        public virtual void LateUpdate()
        {
        }
    }
}
