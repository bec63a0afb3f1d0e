using UnityEngine;

namespace MT
{
    /// <summary>
    /// Scale pulse loop of round and line bombs.
    /// </summary>
    public class BreathingAnimation : TileAnimation
    {
        public Vector3 Scale;

        protected override void Apply(float t)
        {
            Target.localScale = Vector3.Lerp(Vector3.one, Scale, Mathf.Sin(t * Mathf.PI));
        }

        public override void Stop()
        {
            Target.localScale = Vector3.one;
        }
    }
}
