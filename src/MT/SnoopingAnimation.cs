using UnityEngine;

namespace MT
{
    /// <summary>
    /// Side-to-side tilt loop of cube bombs: a turn of Angle degrees, then a rest.
    /// </summary>
    public class SnoopingAnimation : TileAnimation
    {
        public float Angle;
        public float TurnTime;

        protected override void Apply(float t)
        {
            var turn = TurnTime / Mathf.Max(Duration, 0.01f);
            var a = t < turn ? Mathf.Sin(t / turn * Mathf.PI) * Angle : 0f;
            Target.localRotation = Quaternion.Euler(0f, 0f, a);
        }

        public override void Stop()
        {
            Target.localRotation = Quaternion.identity;
        }
    }
}
