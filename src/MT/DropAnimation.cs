/*
 * A tile animation that drops a view from its current local position to a target. Setup works out
 * the duration from the starting speed and the stage gravity. Apply places the view along the path
 * for a given progress t, optionally scaling it in or out. Stop snaps it to the target at full
 * scale.
 */
using System;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Fall of a tile's view to a cell, speeding up by the stage's gravity.
    /// </summary>
    public class DropAnimation : TileAnimation
    {
        /// <summary>
        /// Flags can be combined, but in Apply ZoomIn wins over ZoomOut when both are set.
        /// </summary>
        [Flags]
        public enum Option
        {
            None = 0,
            FadeIn = 1 << 0,
            FadeOut = 1 << 1,
            ZoomIn = 1 << 2,
            ZoomOut = 1 << 3,
        }

        public float Velocity;
        public float ExcessTrip;
        public Option Options;
        Vector3 from;
        Vector3 to;

        public void Setup(Vector3 to, float velocity, float excessTrip, Option options)
        {
            // The start is captured at Setup, so Target must already be in place when Setup is
            // called.
            from = Target.localPosition;
            this.to = to;
            Velocity = velocity;
            ExcessTrip = excessTrip;
            Options = options;
            var distance = Vector3.Distance(from, to);
            // Duration solves distance = v·t + a·t²/2 for t. Starting at rest with an acceleration
            // of 2 over a distance of 4 gives (0 + √16) / 2 = 2.
            var accel = Model.StageOptions.GravitationalAccel;
            // Time to cover the distance from the start speed under constant acceleration.
            Duration = (-velocity + Mathf.Sqrt(velocity * velocity + 2f * accel * distance)) / accel;
        }

        protected override void Apply(float t)
        {
            // Velocity rises with gravity each frame but is held at the stage's terminal velocity.
            Velocity = Mathf.Min(Velocity + Model.StageOptions.GravitationalAccel * Time.deltaTime, Model.StageOptions.TerminalVelocity);
            Target.localPosition = Vector3.Lerp(from, to, t);
            if ((Options & Option.ZoomIn) != 0)
                Target.localScale = Vector3.one * t;
            else if ((Options & Option.ZoomOut) != 0)
                Target.localScale = Vector3.one * (1f - t);
        }

        /// <summary>
        /// Stop always restores full scale, even after a zoom-out animation.
        /// </summary>
        public override void Stop()
        {
            Target.localPosition = to;
            Target.localScale = Vector3.one;
        }
    }
}
