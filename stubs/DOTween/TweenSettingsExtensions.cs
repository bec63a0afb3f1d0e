// Stand-in for DOTween's TweenSettingsExtensions (tween options and sequence building).
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetLoops<T>(this T tween, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            tween.loops = loops == 0 ? 1 : loops;
            tween.loopType = loopType;
            return tween;
        }

        public static T SetRelative<T>(this T tween, bool isRelative = true) where T : Tween
        {
            tween.isRelative = isRelative;
            return tween;
        }

        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.ease = ease;
            return tween;
        }

        public static T SetDelay<T>(this T tween, float delay) where T : Tween
        {
            tween.delay = delay;
            return tween;
        }

        /// <summary>
        /// With isIndependentUpdate the tween runs on unscaled time.
        /// </summary>
        public static T SetUpdate<T>(this T tween, bool isIndependentUpdate) where T : Tween
        {
            tween.isIndependentUpdate = isIndependentUpdate;
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }

        public static T OnUpdate<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onUpdate = action;
            return tween;
        }

        public static Sequence Append(this Sequence sequence, Tween tween)
        {
            // Here and in Join and Insert, the tween is added without checks, unlike DOTween,
            // which logs and skips a null, inactive or already sequenced tween.
            sequence.Add(sequence.duration, tween);
            return sequence;
        }

        public static Sequence Join(this Sequence sequence, Tween tween)
        {
            sequence.Add(sequence.LastStart, tween);
            return sequence;
        }

        public static Sequence Insert(this Sequence sequence, float atPosition, Tween tween)
        {
            sequence.Add(atPosition, tween);
            return sequence;
        }

        public static Sequence AppendInterval(this Sequence sequence, float interval)
        {
            sequence.duration += interval;
            return sequence;
        }

        public static Sequence AppendCallback(this Sequence sequence, TweenCallback callback)
        {
            sequence.Add(sequence.duration, callback);
            return sequence;
        }
    }
}
