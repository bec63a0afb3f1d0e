// Stand-in for DOTween's TweenerCore: tweens a value from its current state to an end value.
using System;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        public T2 startValue;
        public T2 endValue;

        private readonly Func<T2> getter;
        private readonly Action<T2> setter;
        private readonly Func<T2, T2, float, T2> lerp;
        private readonly Func<T2, T2, T2> add;

        internal TweenerCore(object target, Func<T2> getter, Action<T2> setter, T2 endValue, float duration,
            Func<T2, T2, float, T2> lerp, Func<T2, T2, T2> add)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
            this.add = add;
        }

        internal override void Startup()
        {
            startValue = getter();
            if (isRelative)
                endValue = add(startValue, endValue);
        }

        internal override void Render(float position)
        {
            float t = duration > 0 ? position / duration : 1f;
            // Only the ease type shapes t; DOTween's SetEase also takes overshoot and period
            // values, which this stub never stores.
            setter(lerp(startValue, endValue, EaseCurve.Evaluate(ease, t)));
        }
    }
}
