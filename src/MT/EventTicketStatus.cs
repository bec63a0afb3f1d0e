/*
 * Shows the player's event-ticket count in the status bar. Setup turns on track mode, so the
 * number is read from SyncResources.EventTicket at once and again whenever Inventory reports an
 * event-ticket item update. SetTrackMode(false, n) pins the shown number to n, and later updates
 * only redraw that same value. A tap, handled only while visible, plays a click, dispatches
 * SelectedMsg and waits on a description dialog. Show and hide slide the entity vertically between
 * y = 70 and y = -20.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Status-bar event-ticket counter; in track mode it mirrors the synced ticket count,
    /// otherwise it holds a given value. A tap explains what tickets are for.
    /// </summary>
    public class EventTicketStatus : StatusEntity
    {
        /// <summary>
        /// RectTr and Button are bound to the same scene object, so the clickable area is the whole
        /// entity.
        /// </summary>
        [SceneObject("UIRoot/PlayerStatusCanvas/EventTicketStatus")]
        public override RectTransform RectTr { get; protected set; }

        [SceneObject("UIRoot/PlayerStatusCanvas/EventTicketStatus")]
        public override Button Button { get; protected set; }

        [SceneObject("UIRoot/PlayerStatusCanvas/EventTicketStatus/Text")]
        Text ticketText;

        [SceneObject("UIRoot/PlayerStatusCanvas/EventTicketStatus/Image")]
        RectTransform ticketImageTr;

        public bool IsTrackMode { get; private set; }
        public int EventTicketValue { get; private set; }

        public override StatusType StatusType => StatusType.EventTicket;

        protected override bool OnSetup()
        {
            // Track mode is switched on before base.OnSetup runs, so the text already holds the
            // synced count by then.
            SetTrackMode(true);
            return base.OnSetup();
        }

        [Handler("PlayerStatusCanvas/EventTicketStatus", ChoreScheme.Single)]
        IEnumerator Handler(InputAssistant.Clicked msg)
        {
            // Taps are ignored while the entity is hidden, so no sound or dialog comes from an
            // off-screen counter.
            if (!IsVisible)
                yield break;

            SoundModule.PlaySound("ButtonClick");
            SelectedMsg.Dispatch();

            yield return ShowNoticeDialog();
        }

        [Handler]
        void Handler(Inventory.ItemUpdated msg)
        {
            if (msg.Type == Common.ServerItemType.EventTicket)
                UpdateValue();
        }

        public IEnumerator ShowNoticeDialog()
        {
            // Town status is blocked only for the time the dialog is open and is unblocked after
            // WaitForClose returns.
            TownCanvasController.SetBlockStatus(true);

            var dialog = ImagePrefabDialog.Show("UI/EventTicketDescDialog", DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
            yield return DialogEx.WaitForClose(dialog);

            TownCanvasController.SetBlockStatus(false);
        }

        public void SetPositionX(float x)
        {
            // Only X is replaced; Y is left alone because the show and hide animations own it.
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(x);
        }

        public void SetTrackMode(bool isTrackMode, int customValue = 0)
        {
            IsTrackMode = isTrackMode;
            // customValue is stored in track mode too, but UpdateValue overwrites it at once, so
            // it only matters when isTrackMode is false.
            EventTicketValue = customValue;
            UpdateValue();
        }

        public override RectTransform GetIconTransform()
        {
            return ticketImageTr;
        }

        protected override IEnumerator ShowAnimation()
        {
            // The slide starts above the bar at 70 and lands at -20; LerpUnclamped lets BackOut
            // overshoot past -20 before settling.
            Vector2 from = RectTr.anchoredPosition.OverrideY(70);
            Vector2 to = RectTr.anchoredPosition.OverrideY(-20);

            var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, Easing.BackOut(tracker.IntervalRate01));
                yield return WaitFor.Update();
            }
            // The end position is set outright because the last frame's rate may stop short of 1.
            RectTr.anchoredPosition = to;
        }

        protected override IEnumerator HideAnimation()
        {
            // Hiding is linear and half as long as showing, with no overshoot.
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
                EventTicketValue = SyncResources.EventTicket;

            // The text is only written when it is bound; the value is still kept.
            if (ticketText != null)
                ticketText.SetText(EventTicketValue.ToString());
        }
    }
}
