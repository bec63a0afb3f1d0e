using UnityEngine;

namespace MT
{
    /// <summary>
    /// Up-and-down hover loop of homing bombs, played on the sprite of the view.
    /// </summary>
    public class FlutteringAnimation : TileAnimation
    {
        public float Height;
        Vector3 origin;

        public void Setup(float height, float period)
        {
            origin = Target.localPosition;
            Height = height;
            Duration = period;
            IsLoop = true;
        }

        protected override void Apply(float t)
        {
            Target.localPosition = origin + new Vector3(0f, Mathf.Sin(t * Mathf.PI * 2f) * Height * 0.1f, 0f);
        }

        public override void Stop()
        {
            Target.localPosition = origin;
        }
    }
}
