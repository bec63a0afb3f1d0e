/*
 * Shows a town menu button that opens the offerwall. It is visible only when the base flag allows
 * it, Level.IsCleared(12) holds and the toy module reports the offerwall available. After the
 * offerwall closes, a handler logs in if needed and asks the server to check the offerwall,
 * retrying up to five times. On success it starts repeated mail checks. The button slides between
 * x 58 when shown and -140 when hidden.
 */
using System.Collections;
using DG.Tweening;
using Melvezo;
using MT.Protocol;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class OfferwallMenu : MenuEntity
    {
        public override MenuType MenuType
        {
            get { return MenuType.Offerwall; }
        }

        [SceneObject("UIRoot/TownMenuCanvas/Offerwall")]
        public override RectTransform RectTr { get; protected set; }

        [SceneObject("UIRoot/TownMenuCanvas/Offerwall")]
        public override UnityEngine.UI.Button Button { get; protected set; }

        [Injection]
        private ToyModule toyModule;

        [Managed]
        private Chore visibleChecker;

        protected override bool OnSetup()
        {
            // Each visibility check restarts a chore that waits 60 game seconds and then refreshes
            // visibility again, so availability keeps being rechecked about once a minute.
            CheckVisibleCondition = value =>
            {
                Smart.Cleanup(ref visibleChecker);
                visibleChecker = Chore.Execute(VisibleCheckerChore);

                if (value && Level.IsCleared(12) &&
                    toyModule.IsAvailableOfferwall())
                {
                    return true;
                }

                return false;
            };

            return base.OnSetup();
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();
        }

        [Handler("TownMenuCanvas/Offerwall", ChoreScheme.Single)]
        private IEnumerator Handler(InputAssistant.Clicked msg)
        {
            if (!IsVisible)
            {
                yield break;
            }

            SoundModule.PlaySound("ButtonClick");

            // SelectedMsg is dispatched before the availability check, so it goes out even when
            // the offerwall cannot be shown.
            SelectedMsg.Dispatch();

            if (toyModule.IsAvailableOfferwall())
            {
                toyModule.ShowOfferwall();
            }
        }

        [Handler(ChoreScheme.Single)]
        private IEnumerator Handler(ToyModule.OfferwallClosed msg)
        {
            // Up to five attempts are made. A closed channel waits 5 seconds and retries, and no
            // connection waits 3 seconds and retries. Any reply on an open channel ends the loop,
            // whether or not it succeeded.
            for (var i = 0; i < 5; i++)
            {
                yield return ConnectionModule.AssureLogin();

                if (ConnectionModule.IsConnectable())
                {
                    var req = new CheckOfferwallReq();
                    yield return WaitFor.Reply(req);
                    if (req.ChannelClosed)
                    {
                        Debug.Log("CheckOfferwallReq ChannelClosed");
                        yield return WaitFor.GameSeconds(5f);
                        continue;
                    }

                    if (req.Success)
                    {
                        // On success, a mail check is requested with Count 3 and Interval 5.
                        new MailModule.CheckMail
                        {
                            Count = 3,
                            Interval = 5f,
                        }.Dispatch();
                    }

                    break;
                }

                yield return WaitFor.GameSeconds(3f);
            }
        }

        /// <summary>
        /// Toggles the button's object directly, bypassing the show and hide slides, and only while
        /// the menu counts as visible; when hidden, the call does nothing.
        /// </summary>
        public void SetActiveDirectly(bool status)
        {
            if (IsVisible == false)
            {
                return;
            }

            RectTr.SetActive(status);
        }

        protected override void Show()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(58);
        }

        protected override void Hide()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(-140f);
        }

        /// <summary>
        /// Slides in from x -140 to 58 over 0.3 seconds with a back-out curve, then snaps to the
        /// exact end point.
        /// </summary>
        protected override IEnumerator ShowAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideX(-140f);
            var to = RectTr.anchoredPosition.OverrideX(58f);

            var tracker = TimeTracker.Create(0.3f);

            while (!tracker.IsIntervalOver)
            {
                var curveRate = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, curveRate);

                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }

        /// <summary>
        /// Slides out linearly in 0.15 seconds, half the time of the show animation.
        /// </summary>
        protected override IEnumerator HideAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideX(58f);
            var to = RectTr.anchoredPosition.OverrideX(-140f);

            var tracker = TimeTracker.Create(0.15f);

            while (!tracker.IsIntervalOver)
            {
                var curveRate = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, curveRate);

                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }

        private IEnumerator VisibleCheckerChore()
        {
            yield return WaitFor.GameSeconds(60f);

            yield return Exitable.Action(() => RefreshVisible(false));
        }
    }
}
