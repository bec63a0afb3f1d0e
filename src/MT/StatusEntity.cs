/*
 * Abstract base for animated status widgets. Each widget runs a state machine that must be ticked
 * through Update. SetVisible records the wanted visibility and starts Showing or Hiding. Once an
 * animation settles, the Show and Hide entry handlers dispatch Showed or Hidden and compare the
 * result against IsVisible again, so a request that changed mid-animation is still honoured. Pop
 * and Push play a short scale pulse from the Show state. An enable-status message animates an
 * optional plus mark together with the widget's width. Subclasses supply the transforms and the
 * show and hide animations.
 */
using Melvezo;
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public abstract class StatusEntity : ResettableEntity
    {
        /// <summary>
        /// Hiding and Showing are the animated transitions between the settled Hide and Show
        /// states. Pop and Push are pulses that return to Show.
        /// </summary>
        public enum State
        {
            Hide,
            Hiding,
            Showing,
            Show,
            Pop,
            Push,
        }
        private const float PLUS_MARK_ANIMATION_DURATION = 0.2f;

        /// <summary>
        /// Both widths must be set to non-zero values by a subclass, or the plus-mark animation is
        /// skipped.
        /// </summary>
        protected float DefaultWidth, ExtendedWidth;
        protected FSM<State> Fsm = new FSM<State>();
        private Showed showedMsg = new Showed();
        private Hidden hiddenMsg = new Hidden();
        protected Selected SelectedMsg = new Selected();

        /// <summary>
        /// Set when Pop or Push is requested while the same pulse is already playing. PopAnimation
        /// reads it and clears it.
        /// </summary>
        private bool popMore;

        public abstract RectTransform RectTr { get; protected set; }
        public abstract Button Button { get; protected set; }
        public abstract StatusType StatusType { get; }

        public bool      IsVisible { get; protected set; }
        public State CurrentState { get { return Fsm.CurrentState; } }
        public virtual RectTransform PlusMarkTr { get; protected set; }


        protected override bool OnSetup()
        {
            // Every widget starts inactive in the Hide state, whatever its scene setup.
            RectTr.SetActive(false);
            Fsm.Setup(this, State.Hide);
            Button.enabled = true;
            return true;
        }

        public override void Update()
        {
            Fsm.Update();
        }

        protected override void OnCleanup()
        {
            RectTr.SetActive(false);
            Fsm.Cleanup(false);
        }

        #region FSM
        #region Showing State
        [FSM] private IEnumerator Hiding(Updating e)
        {
            yield return HideAnimation();
            // The object is deactivated only after the hide animation ends, so the animation stays
            // visible.
            RectTr.SetActive(false);
            Fsm.SwitchTo(State.Hide);
        }

        [FSM] private IEnumerator Showing(Updating e)
        {
            // The object is activated before the animation, because an inactive object would not
            // be seen animating.
            RectTr.SetActive(true);
            yield return ShowAnimation();
            Fsm.SwitchTo(State.Show);
        }

        [FSM] private void Show(BeginState e)
        {
            showedMsg.Dispatch(StatusType);

            // Covers SetVisible(false) arriving during Showing. That call cannot start Hiding
            // mid-animation, so the switch happens here once Show begins.
            if (IsVisible == false)
                Fsm.SwitchTo(State.Hiding);
        }

        [FSM] private void Hide(BeginState e)
        {
            hiddenMsg.Dispatch(StatusType);

            // The Hide counterpart: a SetVisible(true) that arrived during Hiding starts Showing
            // as soon as Hide begins.
            if (IsVisible)
                Fsm.SwitchTo(State.Showing);
        }
        #endregion



        #region Pop or Push State
        [FSM] private IEnumerator Pop(Updating e)
        {
            yield return PopAnimation(0.3f, 1.1f);
            Fsm.SwitchTo(State.Show);
        }

        [FSM] private IEnumerator Push(Updating e)
        {
            yield return PopAnimation(0.3f, 0.9f);
            Fsm.SwitchTo(State.Show);
        }
        #endregion


        #region PlusMarkShowingState
        [Handler(ChoreScheme.SingleReboot)] private IEnumerator Handler(PlayerStatus.EnableStatusChanged msg)
        {
            if (PlusMarkTr == null)
                yield break;

            // Zero widths mean the subclass has no layout for the mark, so nothing animates.
            if (DefaultWidth.Approximately(0f) || ExtendedWidth.Approximately(0f))
                yield break;

            Func<float, float> easingFunc;
            Vector3 scaleFrom;
            Vector3 scaleTo;
            float widthFrom;
            float widthTo;

            // Enabling grows the mark from zero to full scale while the widget narrows from
            // ExtendedWidth to DefaultWidth. Disabling does the reverse with BackIn easing.
            if (msg.Enable)
            {
                easingFunc = Easing.BackOut;
                scaleFrom = Vector3.zero;
                scaleTo = Vector3.one;
                widthFrom = ExtendedWidth;
                widthTo = DefaultWidth;
            }
            else
            {
                easingFunc = Easing.BackIn;
                scaleFrom = Vector3.one;
                scaleTo = Vector3.zero;
                widthFrom = DefaultWidth;
                widthTo = ExtendedWidth;
            }

            var tracker = TimeTracker.Create(PLUS_MARK_ANIMATION_DURATION, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                float t = easingFunc(tracker.IntervalRate01);
                PlusMarkTr.localScale = Vector3.LerpUnclamped(scaleFrom, scaleTo, t);
                RectTr.sizeDelta = RectTr.sizeDelta.OverrideX(Mathf.LerpUnclamped(widthFrom, widthTo, t));
                yield return WaitFor.Update();
            }
            // Exact end values are set after the loop, because the last eased sample may stop
            // short of or overshoot the target.
            PlusMarkTr.localScale = scaleTo;
            RectTr.sizeDelta = RectTr.sizeDelta.OverrideX(widthTo);
        }
        #endregion
        #endregion

        /// <summary>
        /// Repeated calls with the same value are ignored, so OnVisibilityChanging fires only on a
        /// real change.
        /// </summary>
        public void SetVisible(bool value, bool instant = false)
        {
            if (IsVisible == value)
                return;

            IsVisible = value;

            if (instant)
            {
                var state = value ? State.Show : State.Hide;
                // An instant change skips the animation states and jumps straight to Show or Hide,
                // activating or deactivating the object to match.
                if (Fsm.CurrentState != state)
                {
                    Fsm.SwitchTo(state);
                    RectTr.SetActive(value);
                }
            }
            else if (value && Fsm.CurrentState == State.Hide)
            {
                Fsm.SwitchTo(State.Showing);
            }
            else if (value == false && Fsm.CurrentState == State.Show)
            {
                Fsm.SwitchTo(State.Hiding);
            }

            OnVisibilityChanging();
        }
        public void Pop()
        {
            // A pulse starts only from Show. A second call during a running Pop sets popMore,
            // which extends the current pulse, and calls in other states do nothing.
            if (Fsm.CurrentState == State.Show)
            {
                popMore = false;
                Fsm.SwitchTo(State.Pop);
            }
            else if (Fsm.CurrentState == State.Pop)
            {
                popMore = true;
            }
        }

        public void Push()
        {
            if (Fsm.CurrentState == State.Show)
            {
                popMore = false;
                Fsm.SwitchTo(State.Push);
            }
            else if (Fsm.CurrentState == State.Push)
            {
                popMore = true;
            }
        }

        protected abstract IEnumerator ShowAnimation();
        protected abstract IEnumerator HideAnimation();
        protected virtual void OnVisibilityChanging() { }

        public abstract RectTransform GetIconTransform();

        /// <summary>
        /// Scales the widget from its current scale to scale times that, and back, over time
        /// seconds of scaled frame time. The scale is restored exactly at the end. The curve peaks
        /// at half the duration.
        /// </summary>
        private IEnumerator PopAnimation(float time, float scale)
        {
            Vector3 currentScale = RectTr.localScale;
            Vector3 popScale = currentScale * scale;

            float currentTime = 0f;
            while (currentTime < time)
            {
                currentTime += Time.deltaTime;
                // A queued extra pulse moves time 0.1 s toward the peak without crossing it. With
                // time = 0.3, 0.05 becomes 0.15 and 0.25 becomes 0.15, so the widget swells to
                // full size again.
                if (popMore)
                {
                    popMore = false;
                    if (currentTime < time * 0.5f)
                        currentTime = Mathf.Clamp(currentTime + 0.1f, 0f, time * 0.5f);
                    else
                        currentTime = Mathf.Max(time * 0.5f, currentTime - 0.1f);
                }

                // PingPong with length 0.5 maps progress 0→0.5→1 to 0→0.5→0. CubicOut is then
                // applied to that value.
                float t = Mathf.PingPong(currentTime / time, 0.5f);
                t = Easing.CubicOut(t);
                RectTr.localScale = Vector3.LerpUnclamped(currentScale, popScale, t);

                yield return WaitFor.Update();
            }
            RectTr.localScale = currentScale;
        }
        public class Showed   : MessageBase { }
        public class Hidden   : MessageBase { }
        public class Selected : MessageBase { }
    }
}
