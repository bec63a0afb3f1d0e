// Stand-in for DOTween's shortcut extensions (tweens of a Transform, Graphic or CanvasGroup property).
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// Unlike DOTween's DOMove, DOLocalMove, DOMoveX and DOMoveY, which also take an optional
        /// snapping flag, these stubs have no such parameter, so positions are never rounded to
        /// whole values.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration)
        {
            return Vector(target, () => target.position, v => target.position = new Vector3(v.x, target.position.y, target.position.z),
                new Vector3(endValue, 0, 0), duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration)
        {
            return Vector(target, () => target.position, v => target.position = new Vector3(target.position.x, v.y, target.position.z),
                new Vector3(0, endValue, 0), duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration)
        {
            return Vector(target, () => target.localScale, v => target.localScale = new Vector3(target.localScale.x, v.y, target.localScale.z),
                new Vector3(0, endValue, 0), duration);
        }

        /// <summary>
        /// Rotates to Euler angles, each axis the short way round.
        /// </summary>
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration)
        {
            // DOTween's DORotate also takes a RotateMode, Fast by default; this stub has no such
            // parameter.
            return DOTween.Add(new TweenerCore<Quaternion, Vector3, QuaternionOptions>(target, () => target.rotation.eulerAngles,
                v => target.rotation = Quaternion.Euler(v), endValue, duration,
                (a, b, t) => new Vector3(LerpAngle(a.x, b.x, t), LerpAngle(a.y, b.y, t), LerpAngle(a.z, b.z, t)),
                (a, b) => a + b));
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.Add(new TweenerCore<Color, Color, ColorOptions>(target, () => target.color, v => target.color = v,
                endValue, duration, Color.LerpUnclamped, (a, b) => a + b));
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.Add(new TweenerCore<Color, Color, ColorOptions>(target, () => target.color, v => target.color = v,
                new Color(0, 0, 0, endValue), duration,
                (a, b, t) => new Color(a.r, a.g, a.b, a.a + (b.a - a.a) * t), (a, b) => new Color(a.r, a.g, a.b, a.a + b.a)));
        }

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Add(new TweenerCore<float, float, FloatOptions>(target, () => target.alpha, v => target.alpha = v,
                endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b));
        }

        private static float LerpAngle(float a, float b, float t)
        {
            float delta = ((b - a) % 360f + 540f) % 360f - 180f;
            return a + delta * t;
        }

        private static TweenerCore<Vector3, Vector3, VectorOptions> Vector(Transform target, System.Func<Vector3> getter,
            System.Action<Vector3> setter, Vector3 endValue, float duration)
        {
            return DOTween.Add(new TweenerCore<Vector3, Vector3, VectorOptions>(target, getter, setter, endValue, duration,
                Vector3.LerpUnclamped, (a, b) => a + b));
        }
    }
}
