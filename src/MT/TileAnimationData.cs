/*
 * Asset holding the curves that animate a tile's offset, rotation and scale.
 */
using UnityEngine;

namespace MT
{
    public class TileAnimationData : ScriptableObject
    {
        public AnimationCurve OffsetCurve;
        public AnimationCurve RotationCurve;
        public AnimationCurve ScaleCurve;
    }
}
