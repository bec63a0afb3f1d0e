// Stand-in for DOTween's Tween: a timed animation with delay, loops, ease and callbacks, run by the DOTween manager each frame.
using System;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public TweenCallback onComplete;
        public TweenCallback onUpdate;

        internal object target;
        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool isRelative;
        internal bool isIndependentUpdate;
        internal bool isActive = true;
        internal bool isComplete;
        internal bool started;
        internal float elapsed;
        private float delayElapsed;
        private int renderedLoop;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        internal abstract void Startup();

        /// <summary>
        /// Shows the tween at a position (0..duration) inside one loop.
        /// </summary>
        internal abstract void Render(float position);

        /// <summary>
        /// Moves to a time since the start, loops included; true when that is the end.
        /// </summary>
        internal bool Goto(float time)
        {
            if (!started)
            {
                started = true;
                Startup();
            }
            bool done = loops >= 0 && time >= FullDuration;
            if (done)
                time = FullDuration;
            elapsed = time;
            int loop = duration > 0 ? (int)(time / duration) : 0;
            float position = duration > 0 ? time - loop * duration : 0;
            if (done)
            {
                loop = Math.Max(0, loops - 1);
                position = duration;
            }
            // Crossing into a later loop first shows the end of the loop left behind.
            if (loop > renderedLoop)
                Render(loopType == LoopType.Yoyo && renderedLoop % 2 == 1 ? 0 : duration);
            renderedLoop = loop;
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
                position = duration - position;
            Render(position);
            return done;
        }

        /// <summary>
        /// One frame of a tween that is not inside a sequence; true when it completed.
        /// </summary>
        internal bool Update(float deltaTime)
        {
            if (delayElapsed < delay)
            {
                delayElapsed += deltaTime;
                if (delayElapsed < delay)
                    return false;
                deltaTime = delayElapsed - delay;
            }
            bool done = Goto(elapsed + deltaTime);
            onUpdate?.Invoke();
            if (done)
                Finish();
            return done;
        }

        internal void Finish()
        {
            isComplete = true;
            onComplete?.Invoke();
        }
    }
}
