using Spine;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// The skeleton of a UI (SkeletonGraphic) character, which can also be tinted as a whole.
    /// </summary>
    public class SpineSkeletonGraphic : SpineSkeleton
    {
        public SpineSkeletonGraphic(Skeleton skeleton) : base(skeleton)
        {
        }

        public void SetColor(Color color)
        {
            if (Skeleton == null) return;
            Skeleton.R = color.r;
            Skeleton.G = color.g;
            Skeleton.B = color.b;
            Skeleton.A = color.a;
        }
    }
}
