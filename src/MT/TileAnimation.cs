using UnityEngine;

namespace MT
{
    /// <summary>
    /// One tween that TileAnimator plays on a tile's view; a loop runs until stopped.
    /// </summary>
    public abstract class TileAnimation
    {
        public Transform Target;
        public float Elapsed;
        public float Duration;
        public bool IsLoop;

        /// <summary>
        /// Advances the tween and returns true once it is done.
        /// </summary>
        public bool Step(float deltaTime)
        {
            Elapsed += deltaTime;
            var done = !IsLoop && Elapsed >= Duration;
            Apply(done ? 1f : Duration > 0f ? Mathf.Repeat(Elapsed, Duration) / Duration : 1f);
            return done;
        }

        protected abstract void Apply(float t);

        /// <summary>
        /// Puts the view back as it was before the tween.
        /// </summary>
        public virtual void Stop()
        {
        }
    }
}
