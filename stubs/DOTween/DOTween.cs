// Stand-in for DOTween's DOTween manager: keeps the running tweens and advances them on each engine frame.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public class DOTween : IDOTweenInit
    {
        private static readonly DOTween instance = new DOTween();
        private static readonly List<Tween> tweens = new List<Tween>();
        private static bool hooked;

        private DOTween()
        {
        }

        /// <summary>
        /// Init ignores its three arguments in this stub, unlike DOTween, which applies them to its
        /// global settings.
        /// </summary>
        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            Hook();
            return instance;
        }

        public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity)
        {
            tweens.Capacity = Math.Max(tweens.Count, tweenersCapacity + sequencesCapacity);
            return this;
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Add(new TweenerCore<Vector3, Vector3, VectorOptions>(null, () => getter(), v => setter(v), endValue, duration,
                Vector3.LerpUnclamped, (a, b) => a + b));
        }

        /// <summary>
        /// Kills the tweens of a target; returns how many.
        /// </summary>
        public static int Kill(object target, bool complete = false)
        {
            int count = 0;
            foreach (var tween in tweens.ToArray())
            {
                // Only the target is matched here, unlike DOTween's Kill, which also matches a
                // tween's id.
                if (Equals(tween.target, target))
                {
                    tween.Kill(complete);
                    count++;
                }
            }
            return count;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            Hook();
            tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween)
        {
            tweens.Remove(tween);
        }

        private static void Hook()
        {
            LibraryDriver.Ensure();
            if (!hooked)
            {
                hooked = true;
                LibraryDriver.EveryFrame(Update);
            }
        }

        private static void Update()
        {
            foreach (var tween in tweens.ToArray())
            {
                if (!tween.isActive)
                    continue;
                // Safe mode: a tween whose target was destroyed is killed, not run.
                if (tween.target is UnityEngine.Object obj && obj == null)
                {
                    tween.Kill();
                    continue;
                }
                // Exceptions are always caught here, while DOTween catches them only in safe mode.
                try
                {
                    if (tween.Update(tween.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime))
                        tweens.Remove(tween);
                }
                catch (Exception e)
                {
                    // Safe mode: a tween that fails is killed and the others go on.
                    Debug.LogException(e);
                    tween.Kill();
                }
            }
        }
    }
}
