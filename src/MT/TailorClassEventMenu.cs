/*
 * Shows a town menu slot for the tailor class event while the event module reports the event as
 * on. A timer chore updates the remaining-time label once per game second. When the label text
 * comes back empty, the chore hides the label, dispatches Expired and stops. Begin and End
 * messages re-run the visibility check, and that check starts or stops the timer. A click sends
 * the module a dialog-open request and waits for the reply.
 */
using System;
using System.Collections;
using Melvezo;

namespace MT
{
    public class TailorClassEventMenu : MenuSlotEntity
    {
        #region Scene/Prefab References
        [Prefab("Town/Menu/TailoringClass", "UIRoot/TownMenuCanvas", "TailoringClass")]
        public override UnityEngine.RectTransform RectTr { get; protected set; }
        [Prefab("Town/Menu/TailoringClass")]
        public override UnityEngine.UI.Button Button { get; protected set; }
        [Prefab("Town/Menu/TailoringClass", ChildPath = "Timer/Text")]
        public UnityEngine.UI.Text TimeText { get; protected set; }
        #endregion

        #region Injected Modules
        [Injection]
        private TailorClassEventModule eventModule;
        #endregion
        
        #region Managed Fields
        [Managed]
        private Chore timerChore = null;
        #endregion

        #region Overrides for Un-Handler
        protected override bool OnSetup()
        {
            // Visible only when requested and the event is on. The old timer is cleaned up before
            // a new one starts.
            CheckVisibleCondition = (value) =>
            {
                Smart.Cleanup(ref timerChore);
                if (value && IsDisplayable())
                {
                    timerChore = Chore.Execute(TimerChore);
                    return true;
                }

                return false;
            };
            return base.OnSetup();
        }

        protected override void OnCleanup()
        {
            // Cleared before base cleanup so no later check can restart the timer.
            CheckVisibleCondition = null;
            base.OnCleanup();
        }
        #endregion

        #region Handlers
        [Handler(ObjectName = "TownMenuCanvas/TailoringClass", Scheme = ChoreScheme.Single)]
        IEnumerator Handler(InputAssistant.Clicked msg)
        {
            if (IsVisible == false)
                yield break;

            SoundModule.PlaySound("ButtonClick");

            // FromMenu marks the request as coming from this button. The handler waits for the
            // module's reply before it finishes.
            var req = new TailorClassEventModule.OpenDialogReq() { FromMenu = true };
            yield return WaitFor.Reply(req);
        }

        [Handler]
        private void Handler(TailorClassEventModule.Begin msg)
        {
            RefreshVisible();
        }

        [Handler]
        private void Handler(TailorClassEventModule.End msg)
        {
            RefreshVisible();
        }
        #endregion

        #region Un-Handler Functions
        public override float GetPriority()
        {
            var remainTime = eventModule.GetRemainTime();
            // Sooner-ending events rank higher: 48 hours left gives 952, and 1 hour left gives
            // 999.
            return 1000 - (float)remainTime.TotalHours;
        }

        public override bool IsDisplayable()
        {
            return eventModule.IsEventOn();
        }
        #endregion

        IEnumerator TimerChore()
        {
            TimeText.SetActive(true);

            while (true)
            {
                if (UpdateTime() == false)
                {
                    // 이벤트 시간이 끝났음. 메뉴를 갱신 합니다.
                    new TailorClassEventModule.Expired().Dispatch();
                    yield break;
                }

                yield return WaitFor.GameSeconds(1);
            }
        }

        private bool UpdateTime()
        {
            // A null or empty string means the event has no remaining time.
            var timeString = eventModule.GetCurrentEventRemainTime();
            if (timeString.IsNullOrEmpty() == false)
            {
                TimeText.SetText(timeString);
                return true;
            }

            TimeText.SetActive(false);
            return false;
        }

    }
}
