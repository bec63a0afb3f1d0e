/*
 * Shows a town menu slot for the special offer while the offer is on sale. A once-per-second timer
 * chore writes the remaining-time text. When that text comes back empty, the chore hides it,
 * dispatches SpecialOfferExpired and stops. Offer begin and end messages re-run the visibility
 * check, which starts or stops the timer. A click dispatches OpenSpecialOffer.
 */
using System.Collections;
using Melvezo;

namespace MT
{
    public class SpecialOfferMenu : MenuSlotEntity
    {
        #region Scene/Prefab References
        [Prefab("Town/Menu/SpecialOffer", "UIRoot/TownMenuCanvas", "SpecialOffer")]
        public override UnityEngine.RectTransform RectTr { get; protected set; }
        [Prefab("Town/Menu/SpecialOffer")]
        public override UnityEngine.UI.Button Button { get; protected set; }
        [Prefab("Town/Menu/SpecialOffer", ChildPath = "Timer/Text")]
        public UnityEngine.UI.Text TimeText { get; protected set; }
        #endregion

        #region Injected Modules
        [Injection]
        private SpecialOfferModule specialOfferModule;
        #endregion
        
        #region Managed Fields
        [Managed]
        private Chore timerChore = null;
        #endregion

        #region Overrides for Un-Handler
        protected override bool OnSetup()
        {
            // Shown only when requested and the offer is on sale. The previous timer is cleaned up
            // first, so only the new one can be running.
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

            // 튜토리얼 처리로 True를 해 둬서, Updater의 초기화가 잘못 되는 문제가 있음.
            // 초기화가 잘 되도록 한번 실행시킴.
            UpdateTime();

            return base.OnSetup();
        }

        protected override void OnCleanup()
        {
            // Dropping the delegate before base cleanup stops any later check from starting a
            // timer.
            CheckVisibleCondition = null;
            base.OnCleanup();
        }

        #endregion

        #region Handlers
        [Handler(ObjectName = "TownMenuCanvas/SpecialOffer")]
        private void Handler(InputAssistant.Clicked msg)
        {
            if (IsVisible == false)
                return;

            SoundModule.PlaySound("ButtonClick");
            // Fires the open request and returns at once, without waiting for a reply.
            new SpecialOfferModule.OpenSpecialOffer().Dispatch();
        }

        [Handler]
        private void Handler(SpecialOfferModule.SpecialOfferBegin msg)
        {
            RefreshVisible();
        }

        [Handler]
        private void Handler(SpecialOfferModule.SpecialOfferEnd msg)
        {
            RefreshVisible();
        }
        #endregion

        #region Un-Handler Functions
        public override float GetPriority()
        {
            // The remaining time is computed here from the offer's end time and TimeModule.Now().
            var remainTime = specialOfferModule.SpecialOfferEndTime - TimeModule.Now();
            // A sooner end gives a larger value: 10 hours left gives 990, and 2 hours left gives
            // 998. Once the end has passed, the value goes above 1000.
            return 1000 - (float)remainTime.TotalHours;
        }

        public override bool IsDisplayable()
        {
            return specialOfferModule.IsSpecialOfferOnSale;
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
                    new SpecialOfferModule.SpecialOfferExpired().Dispatch();
                    yield break;
                }

                yield return WaitFor.GameSeconds(1);
            }
        }

        private bool UpdateTime()
        {
            // A null or empty text means the offer has no time left.
            var timeString = specialOfferModule.GetSpecialOfferRemainTimeText();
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
