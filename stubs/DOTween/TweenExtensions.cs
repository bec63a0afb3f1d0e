// Stand-in for DOTween's TweenExtensions (control of a running tween).
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static float Duration(this Tween tween, bool includeLoops = true)
        {
            return includeLoops ? tween.FullDuration : tween.duration;
        }

        /// <summary>
        /// Stops the tween for good; with complete, it first jumps to its end and completes.
        /// </summary>
        public static void Kill(this Tween tween, bool complete = false)
        {
            if (!tween.isActive)
                return;
            if (complete)
                tween.Complete();
            tween.isActive = false;
            DOTween.Remove(tween);
        }

        /// <summary>
        /// Jumps to the end (of the current loop for endless loops) and calls onComplete.
        /// </summary>
        public static void Complete(this Tween tween)
        {
            if (!tween.isActive || tween.isComplete)
                return;
            float end = tween.loops < 0 ? (tween.elapsed - tween.elapsed % tween.duration) + tween.duration : tween.FullDuration;
            tween.Goto(end);
            tween.Finish();
            DOTween.Remove(tween);
        }
    }
}
