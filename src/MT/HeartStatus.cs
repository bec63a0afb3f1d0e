/*
 * Shows hearts in the status bar. In track mode each Heart.StateUpdated copies Heart.CurrentState;
 * SetTrackMode(false, state) holds the given state instead. UpdateValue switches between the count
 * with heart image and the infinite image, and picks the time text. A tap, once the town popup
 * sequence has ended, runs the heart purchase with a sound on success. Show and hide use the
 * shared vertical slide.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Status-bar heart counter with the refill countdown, or the time left of infinite hearts; in
    /// track mode it mirrors Heart, otherwise it holds a given state. A tap offers hearts for coins.
    /// </summary>
    public class HeartStatus : StatusEntity
    {
        [SceneObject("UIRoot/PlayerStatusCanvas/HeartStatus")]
        public override RectTransform RectTr { get; protected set; }

        [SceneObject("UIRoot/PlayerStatusCanvas/HeartStatus")]
        public override Button Button { get; protected set; }

        [SceneObject("UIRoot/PlayerStatusCanvas/HeartStatus/Board/PlusMark")]
        public override RectTransform PlusMarkTr { get; protected set; }

        [SceneObject("UIRoot/PlayerStatusCanvas/HeartStatus/CountText")]
        Text countText;

        [SceneObject("UIRoot/PlayerStatusCanvas/HeartStatus/TimeText")]
        Text timeText;

        [SceneObject("UIRoot/PlayerStatusCanvas/HeartStatus/Image")]
        RectTransform heartImageTr;

        [SceneObject("UIRoot/PlayerStatusCanvas/HeartStatus/InfiniteImage")]
        RectTransform infiniteImageTr;

        /// <summary>
        /// Widths used for the entity's default and extended layouts.
        /// </summary>
        const float DEFAULT_TRANSFORM_WIDTH = 180;
        const float EXTENDED_TRANSFORM_WIDTH = 200;

        public bool IsTrackMode { get; private set; }
        public Heart.State HeartState { get; private set; }

        public override StatusType StatusType => StatusType.Heart;

        protected override bool OnSetup()
        {
            // The widths are assigned before base.OnSetup runs, and track mode is switched on so
            // the first state is live.
            DefaultWidth = DEFAULT_TRANSFORM_WIDTH;
            ExtendedWidth = EXTENDED_TRANSFORM_WIDTH;
            SetTrackMode(true);
            return base.OnSetup();
        }

        [Handler("PlayerStatusCanvas/HeartStatus", ChoreScheme.Single)]
        IEnumerator Handler(InputAssistant.Clicked msg)
        {
            if (!IsVisible)
                yield break;

            SoundModule.PlaySound("ButtonClick");
            SelectedMsg.Dispatch();

            // The click sound and SelectedMsg still happen while the town popup sequence is
            // running; only the purchase is held back.
            if (TownPopupSequenceModule.IsSequenceEnd() == false)
                yield break;

            // The AddLife sound plays only through the success callback, so a cancelled or failed
            // purchase is silent.
            System.Action funcOnSuccess = () => SoundModule.PlaySound("AddLife");
            yield return Heart.Buy(funcOnSuccess);
        }

        [Handler]
        void Handler(Heart.StateUpdated msg)
        {
            UpdateValue();
        }

        public override RectTransform GetIconTransform()
        {
            return heartImageTr;
        }

        public void SetTrackMode(bool isTrackMode, Heart.State customState = default(Heart.State))
        {
            IsTrackMode = isTrackMode;
            // In track mode customState is overwritten at once by the live state, so it only
            // matters when isTrackMode is false.
            HeartState = customState;
            UpdateValue();
        }

        protected override IEnumerator ShowAnimation()
        {
            Vector2 from = RectTr.anchoredPosition.OverrideY(70);
            Vector2 to = RectTr.anchoredPosition.OverrideY(-20);

            var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, Easing.BackOut(tracker.IntervalRate01));
                yield return WaitFor.Update();
            }
            RectTr.anchoredPosition = to;
        }

        protected override IEnumerator HideAnimation()
        {
            Vector2 from = RectTr.anchoredPosition.OverrideY(-20);
            Vector2 to = RectTr.anchoredPosition.OverrideY(70);

            var tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, Easing.Linear(tracker.IntervalRate01));
                yield return WaitFor.Update();
            }
            RectTr.anchoredPosition = to;
        }

        void UpdateValue()
        {
            if (IsTrackMode)
                HeartState = Heart.CurrentState;

            // When infinite, the count text and heart image are hidden and the infinite image
            // shows.
            var infinite = HeartState.InfiniteStatus;
            heartImageTr.SetActive(!infinite);
            infiniteImageTr.SetActive(infinite);
            countText.gameObject.SetActive(!infinite);
            // The count text is written even when hidden, so it is current when infinite hearts
            // end.
            countText.SetText(HeartState.Count.ToString());

            // The time text is the infinite time left, a full-hearts label once Count reaches
            // Heart.MAX_COUNT, or the refill countdown. The remaining-time strings come from
            // Heart, even when a custom state is held. The text is only refreshed on state updates
            // or SetTrackMode.
            if (infinite)
                timeText.SetText(Heart.GetInfiniteRemainTimeString());
            else if (Heart.MAX_COUNT <= HeartState.Count)
                timeText.SetLocalizedText("desc_heartFullTitle");
            else
                timeText.SetText(Heart.GetChargeRemainTimeString());
        }
    }
}
