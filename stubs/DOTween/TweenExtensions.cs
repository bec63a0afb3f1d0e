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
        /// Jumps to the end and calls onComplete; endless loops have no end, so they are left alone.
        /// </summary>
        public static void Complete(this Tween tween)
        {
            if (!tween.isActive || tween.isComplete || tween.loops < 0)
                return;
            tween.Goto(tween.FullDuration);
            tween.Finish();
            DOTween.Remove(tween);
        }
    }
}
