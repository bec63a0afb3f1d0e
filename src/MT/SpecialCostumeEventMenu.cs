/*
 * Shows a town menu slot for the special costume event while the event module reports the event as
 * on. A timer chore updates a remaining-time label once per game second. When the label text comes
 * back empty, the chore hides the label, dispatches an Expired message and stops. Begin and End
 * messages re-run the visibility check, and that check starts or stops the timer. A click asks the
 * module to open its dialog.
 */
using System;
using System.Collections;
using Melvezo;

namespace MT
{
    public class SpecialCostumeEventMenu : MenuSlotEntity
    {
        #region Scene/Prefab References
        [Prefab("Town/Menu/SpecialCostumeEvent", "UIRoot/TownMenuCanvas", "SpecialCostumeEvent")]
        public override UnityEngine.RectTransform RectTr { get; protected set; }
        [Prefab("Town/Menu/SpecialCostumeEvent")]
        public override UnityEngine.UI.Button Button { get; protected set; }
        [Prefab("Town/Menu/SpecialCostumeEvent", ChildPath = "Timer/Text")]
        public UnityEngine.UI.Text TimeText { get; protected set; }
        #endregion

        #region Injected Modules
        [Injection]
        private SpecialCostumeEventModule eventModule;
        #endregion
        
        #region Managed Fields
        [Managed]
        private Chore timerChore = null;
        #endregion

        #region Overrides for Un-Handler
        protected override bool OnSetup()
        {
            // Visible only when asked to be and the event is on. The old timer is cleaned up
            // first, so every check leaves at most the newly started timer running.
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
            // Cleared before base cleanup, so later visibility checks can no longer start a timer.
            CheckVisibleCondition = null;
            base.OnCleanup();
        }
        #endregion

        #region Handlers
        [Handler(ObjectName = "TownMenuCanvas/SpecialCostumeEvent", Scheme = ChoreScheme.Single)]
        IEnumerator Handler(InputAssistant.Clicked msg)
        {
            if (IsVisible == false)
                yield break;

            SoundModule.PlaySound("ButtonClick");

            // FromMenu marks the dialog request as coming from this button. The handler waits for
            // the module's reply before it ends.
            var req = new SpecialCostumeEventModule.OpenDialogReq() { FromMenu = true };
            yield return WaitFor.Reply(req);
        }

        [Handler]
        private void Handler(SpecialCostumeEventModule.Begin msg)
        {
            RefreshVisible();
        }

        [Handler]
        private void Handler(SpecialCostumeEventModule.End msg)
        {
            RefreshVisible();
        }
        #endregion

        #region Un-Handler Functions
        public override float GetPriority()
        {
            var remainTime = eventModule.GetRemainTime();
            // Events that end sooner get a larger value. With 36 hours left the priority is 964,
            // and with 30 minutes left it is 999.5.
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
                    yield return Exitable.Dispatch(new SpecialCostumeEventModule.Expired(), null);
                    yield break;
                }

                yield return WaitFor.GameSeconds(1);
            }
        }

        private bool UpdateTime()
        {
            // A null or empty string is taken to mean no time remains.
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
