/*
 * Runs simple frame-by-frame tweens. A Data record holds the targets, from and to values, easing
 * functions and callbacks, and its AnimType flags choose which properties are driven. PlayTween is
 * the single loop behind both Play overloads and TweenAnimationChore: it waits for the delay,
 * interpolates every flagged property each frame, snaps to the final values and then calls the end
 * callback. The private setters write to the transform, rect transform or alpha targets and skip
 * any target that is null. The list forms start one chore per Data and wait for all of them to
 * finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace MT {
    public class TweenAnimation {
        /// <summary>
        /// Only the fields that match the flags set in AnimType are read. Tr or RectTr is needed
        /// for any transform type, and for Alpha any of CanvasGroup, Graphic, Text, SpineCharacter
        /// or GameObject.
        /// </summary>
        public class Data {
            public AnimationType AnimType;
            public Func<float, float> EasingFunc;
            public Func<float, float> EasingFuncX;
            public Func<float, float> EasingFuncY;
            public GameObject GameObject;
            public RectTransform RectTr;
            public Transform Tr;
            public Text Text;
            public CanvasGroup CanvasGroup;
            public Graphic Graphic;
            public SpineCharacter SpineCharacter;
            public Vector3 PositionFrom, PositionTo;
            public Vector3 GlobalPositionFrom, GlobalPositionTo;
            public Vector3 AnchoredPositionFrom, AnchoredPositionTo;
            /// <summary>
            /// Move is another name for the anchored position, matching AnimationType.Move.
            /// </summary>
            public Vector3 MoveFrom { get { return AnchoredPositionFrom; } set { AnchoredPositionFrom = value; } }
            public Vector3 MoveTo { get { return AnchoredPositionTo; } set { AnchoredPositionTo = value; } }
            public Vector3 ScaleFrom, ScaleTo;
            public Quaternion RotationFrom, RotationTo;
            public float AlphaFrom, AlphaTo;
            public float OvershotMagnitude;
            public float ShakeRotationAmount;
            public float ShakePositionAmount;
            /// <summary>
            /// When set, the position shake is centred on each frame's current position instead of
            /// the position captured at the start, and that position is not restored at the end.
            /// </summary>
            public bool DynamicPosition;
            public float Duration;
            public float Delay;
            public Action FuncOnStart;
            public Action FuncOnEnd;
            public Action UpdateFunc;

            /// <summary>
            /// With Move equal to AnchoredPosition, HasType(Move) and HasType(AnchoredPosition)
            /// always give the same answer.
            /// </summary>
            public bool HasType(AnimationType type) {
                return AnimType.HasFlag(type);
            }
        }

        /// <summary>
        /// Flags can be combined, so one Data can, for example, move, scale and fade at once.
        /// </summary>
        [Flags]
        public enum AnimationType {
            Position         = 1 << 0,
            GlobalPosition   = 1 << 1,
            AnchoredPosition = 1 << 2,
            Scale            = 1 << 3,
            Alpha            = 1 << 4,
            Rotation         = 1 << 5,
            ShakeRotation    = 1 << 6,
            ShakePosition    = 1 << 7,
            Move             = AnchoredPosition,
        }

        public static IEnumerator Play(Data data) {
            yield return PlayTween(data);
        }

        /// <summary>
        /// Every tween starts at once as its own chore, so the total time is that of the longest
        /// tween, delay included.
        /// </summary>
        public static IEnumerator Play(List<Data> dataList) {
            List<ChoreSignalChoreFinished> choreSignals = new List<ChoreSignalChoreFinished>();
            foreach (Data data in dataList) {
                Chore chore = Chore.Execute(PlayTween(data));
                choreSignals.Add(WaitFor.Chore(chore));
            }
            yield return WaitFor.All(choreSignals);
        }

        public static TweenAnimationChore CreateChore(Data data) {
            return new TweenAnimationChore(data);
        }

        public static TweenAnimationChore CreateChore(List<Data> dataList) {
            return new TweenAnimationChore(dataList);
        }

        /// <summary>
        /// The timer starts only after the delay and FuncOnStart, so the Duration does not include
        /// the delay.
        /// </summary>
        private static IEnumerator PlayTween(Data data) {
            if (0f < data.Delay) {
                yield return WaitFor.GameSeconds(data.Delay);
            }
            data.FuncOnStart?.Invoke();

            // A RectTransform-only Data still gets position, scale and rotation, because Tr falls
            // back to RectTr.
            data.Tr = data.Tr ?? data.RectTr;

            // These are the values after FuncOnStart has run. The shakes start from them and
            // restore them at the end.
            Quaternion originalRotation = data.Tr != null ? data.Tr.localRotation : Quaternion.identity;
            Vector3 originalPosition = data.Tr != null ? data.Tr.localPosition : Vector3.zero;

            var tracker = TimeTracker.Create(data.Duration, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver) {
                // -1 marks an easing function that is not set. A flagged type that reads t with no
                // EasingFunc interpolates at -1; for example, LerpUnclamped from 0 to 10 gives
                // -10.
                float t = data.EasingFunc?.Invoke(tracker.IntervalRate01) ?? -1f;
                float tx = data.EasingFuncX?.Invoke(tracker.IntervalRate01) ?? -1f;
                float ty = data.EasingFuncY?.Invoke(tracker.IntervalRate01) ?? -1f;

                if (data.HasType(AnimationType.Position)) {
                    // The separate X and Y easing is used only when both are set. That path builds
                    // a Vector3 with z = 0 and clamps each axis to its range.
                    if (tx != -1f && ty != -1f) {
                        SetPosition(data, new Vector3(Mathf.Lerp(data.PositionFrom.x, data.PositionTo.x, tx), Mathf.Lerp(data.PositionFrom.y, data.PositionTo.y, ty)));
                    } else {
                        // LerpUnclamped lets an easing value above 1 overshoot the target, for
                        // example in a back or elastic curve.
                        SetPosition(data, Vector3.LerpUnclamped(data.PositionFrom, data.PositionTo, t));
                    }
                }
                if (data.HasType(AnimationType.GlobalPosition)) {
                    if (tx != -1f && ty != -1f) {
                        SetGlobalPosition(data, new Vector3(Mathf.Lerp(data.GlobalPositionFrom.x, data.GlobalPositionTo.x, tx), Mathf.Lerp(data.GlobalPositionFrom.y, data.GlobalPositionTo.y, ty)));
                    } else {
                        SetGlobalPosition(data, Vector3.LerpUnclamped(data.GlobalPositionFrom, data.GlobalPositionTo, t));
                    }
                }
                if (data.HasType(AnimationType.AnchoredPosition)) {
                    if (tx != -1f && ty != -1f) {
                        SetAnchoredPosition(data, new Vector3(Mathf.Lerp(data.AnchoredPositionFrom.x, data.AnchoredPositionTo.x, tx), Mathf.Lerp(data.AnchoredPositionFrom.y, data.AnchoredPositionTo.y, ty)));
                    } else {
                        SetAnchoredPosition(data, Vector2.LerpUnclamped(data.AnchoredPositionFrom, data.AnchoredPositionTo, t));
                    }
                }
                if (data.HasType(AnimationType.Scale)) {
                    SetScale(data, Vector3.LerpUnclamped(data.ScaleFrom, data.ScaleTo, t));
                }
                if (data.HasType(AnimationType.Alpha)) {
                    // Alpha uses the clamped Lerp, so overshooting easing never pushes it outside
                    // the range between AlphaFrom and AlphaTo.
                    SetAlpha(data, Mathf.Lerp(data.AlphaFrom, data.AlphaTo, t));
                }
                if (data.HasType(AnimationType.ShakeRotation)) {
                    // Only the z angle shakes. It is a fresh random value each frame, scaled by
                    // ShakeRotationAmount and tracker.InverseIntervalRate01.
                    Quaternion q = Quaternion.Euler(new Vector3(0, 0, Random.insideUnitSphere.z * data.ShakeRotationAmount * tracker.InverseIntervalRate01));
                    SetRotation(data, q);
                }
                if (data.HasType(AnimationType.ShakePosition)) {
                    // x and y come from two separate random samples. Because this runs after the
                    // Position step, with DynamicPosition set it offsets the position that was
                    // just tweened this frame.
                    Vector3 p = data.DynamicPosition ? data.Tr.localPosition : originalPosition;
                    p.x += Random.insideUnitSphere.x * data.ShakePositionAmount;
                    p.y += Random.insideUnitSphere.y * data.ShakePositionAmount;
                    SetPosition(data, p);
                }
                // This runs after ShakeRotation, so when both flags are set the eased rotation
                // overwrites the shake each frame.
                if (data.HasType(AnimationType.Rotation)) {
                    SetRotation(data, Quaternion.LerpUnclamped(data.RotationFrom, data.RotationTo, t));
                }

                // Runs after every property has been written for the frame, so the callback sees
                // this frame's values.
                data.UpdateFunc?.Invoke();

                yield return WaitFor.Update();
            }

            // 상태를 마지막 프레임으로 설정
            if (data.HasType(AnimationType.Position)) {
                // The last loop frame can end with a rate below 1, so each flagged property is set
                // exactly to its target here.
                SetPosition(data, data.PositionTo);
            }
            if (data.HasType(AnimationType.GlobalPosition)) {
                SetGlobalPosition(data, data.GlobalPositionTo);
            }
            if (data.HasType(AnimationType.AnchoredPosition)) {
                SetAnchoredPosition(data, data.AnchoredPositionTo);
            }
            if (data.HasType(AnimationType.Scale)) {
                SetScale(data, data.ScaleTo);
            }
            if (data.HasType(AnimationType.Alpha)) {
                SetAlpha(data, data.AlphaTo);
            }
            // 흔들림 복구
            if (data.HasType(AnimationType.ShakeRotation)) {
                // The shake only ever starts from the original rotation, so that rotation is put
                // back. If Rotation is also set, the next step then replaces it with RotationTo.
                SetRotation(data, originalRotation);
            }
            if (data.HasType(AnimationType.ShakePosition) && !data.DynamicPosition) {
                SetPosition(data, originalPosition);
            }
            if (data.HasType(AnimationType.Rotation)) {
                SetRotation(data, data.RotationTo);
            }

            // One more update after the final values are set, then FuncOnEnd, so listeners see the
            // finished state before the end callback.
            data.UpdateFunc?.Invoke();

            data.FuncOnEnd?.Invoke();
        }

        /// <summary>
        /// The transform setters write local values, except SetGlobalPosition, which writes the
        /// world position. Each one does nothing when Tr is null.
        /// </summary>
        private static void SetPosition(Data data, Vector3 position) {
            if (data.Tr == null) {
                return;
            }
            data.Tr.localPosition = position;
        }

        private static void SetGlobalPosition(Data data, Vector3 position) {
            if (data.Tr == null) {
                return;
            }
            data.Tr.position = position;
        }

        /// <summary>
        /// The parameter is a Vector2, so any z value passed in is dropped. This setter uses RectTr
        /// and ignores Tr.
        /// </summary>
        private static void SetAnchoredPosition(Data data, Vector2 anchoredPosition) {
            if (data.RectTr == null) {
                return;
            }
            data.RectTr.anchoredPosition = anchoredPosition;
        }

        private static void SetScale(Data data, Vector3 scale) {
            if (data.Tr == null) {
                return;
            }
            data.Tr.localScale = scale;
        }

        private static void SetRotation(Data data, Quaternion rotation) {
            if (data.Tr == null) {
                return;
            }
            data.Tr.localRotation = rotation;
        }

        /// <summary>
        /// Every alpha target that is set gets the value, so a CanvasGroup and a Graphic can fade
        /// together.
        /// </summary>
        private static void SetAlpha(Data data, float alpha) {
            if (data.CanvasGroup != null) {
                data.CanvasGroup.alpha = alpha;
            }
            if (data.Graphic != null) {
                data.Graphic.color = data.Graphic.color.OverrideAlpha(alpha);
            }
            if (data.Text != null) {
                data.Text.color = data.Text.color.OverrideAlpha(alpha);
            }
            // A SpineCharacter takes precedence, and the GameObject's renderers are used only when
            // it is null.
            if (data.SpineCharacter != null) {
                data.SpineCharacter.Skeleton.A = alpha;
            } else if (data.GameObject != null) {
                Renderer[] allRenderers = data.GameObject.GetComponentsInChildren<Renderer>();
                foreach (Renderer renderer in allRenderers) {
                    // Unity's Renderer.materials returns per-renderer material instances. Each
                    // material gets "_Alpha" if it has that property, otherwise the alpha channel
                    // of "_Color"; a material with neither is left unchanged.
                    foreach (Material material in renderer.materials) {
                        if (material.HasProperty("_Alpha")) {
                            material.SetFloat("_Alpha", alpha);
                        } else if (material.HasProperty("_Color")) {
                            Color color = material.GetColor("_Color");
                            color.a = alpha;
                            material.SetColor("_Color", color);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the same concurrent playback as Play(List) in a chore that can be cancelled,
        /// keeping every tween's chore so End can stop them.
        /// </summary>
        public class TweenAnimationChore : ChoreBase {
            private List<Data> animData;
            private List<Chore> animChores = new List<Chore>();

            public TweenAnimationChore(List<Data> dataList) {
                this.animData = dataList;
            }

            public TweenAnimationChore(Data data) {
                this.animData = new List<Data> { data };
            }

            /// <summary>
            /// An empty or null list finishes at once. Otherwise each tween gets its own chore, and
            /// Start finishes when all of them have.
            /// </summary>
            public override IEnumerator Start() {
                if (animData == null || animData.Count == 0)
                    yield break;

                animChores.Clear();

                List<ChoreSignal> choreSignals = new List<ChoreSignal>();
                foreach (Data data in animData) {
                    Chore chore = Chore.Execute(PlayTween(data));
                    animChores.Add(chore);
                    choreSignals.Add(WaitFor.Chore(chore));
                }
                yield return WaitFor.All(choreSignals);
            }

            /// <summary>
            /// Cancels any tween still running, then drops both lists. After End, Start finds
            /// animData null and finishes at once.
            /// </summary>
            public override void End(Chore chore) {
                foreach (Chore animChore in animChores) {
                    if (animChore.IsExecuting) {
                        animChore.Cancel();
                    }
                }
                animChores = null;
                animData = null;
            }
        }
    }
}
