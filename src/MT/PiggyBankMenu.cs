/*
 * A town menu slot whose visibility follows the piggy bank offer. While the slot is shown, a timer
 * writes the time left each second and asks for a new visibility check once that text is empty. A
 * click asks PiggyBankModule to open the piggy bank and waits for the reply, and an UpdateVisible
 * message re-runs the visibility check.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Town slot of the piggy bank offer: shown while an offer runs, with its time left; a tap
    /// opens the piggy bank.
    /// </summary>
    public class PiggyBankMenu : MenuSlotEntity
    {
        public class UpdateVisible : MessageBase { }

        [Prefab("Town/Menu/PiggyBank", "UIRoot/TownMenuCanvas", "PiggyBank")]
        public override RectTransform RectTr { get; protected set; }

        [Prefab("Town/Menu/PiggyBank")]
        public override Button Button { get; protected set; }

        [Prefab("Town/Menu/PiggyBank", ChildPath = "Timer/Text")]
        public Text TimeText { get; protected set; }

        [Injection] PiggyBankModule piggyBankModule;

        [Managed] Chore timerChore;

        protected override bool OnSetup()
        {
            // Every check first stops the old timer and starts a new one only when the slot is
            // shown, so at most one timer runs.
            CheckVisibleCondition = value =>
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
            CheckVisibleCondition = null;
            base.OnCleanup();
        }

        [Handler("TownMenuCanvas/PiggyBank", ChoreScheme.Single)]
        IEnumerator Handler(InputAssistant.Clicked msg)
        {
            // A click that lands while the slot is hidden is ignored.
            if (!IsVisible)
                yield break;

            SoundModule.PlaySound("ButtonClick");
            yield return WaitFor.Reply(new PiggyBankModule.OpenDialogReq { FromButton = true });
        }

        [Handler]
        void Handler(UpdateVisible msg)
        {
            RefreshVisible();
        }

        public override float GetPriority()
        {
            // With 5 hours left this gives 995. The fewer hours left, the higher the priority, and
            // past expiry it rises above 1000.
            return 1000 - (float)(Model.BasicStorage.PiggyBankExpireTime - TimeModule.Now()).TotalHours;
        }

        public override bool IsDisplayable()
        {
            return !piggyBankModule.GetPid().IsNullOrEmpty() && !piggyBankModule.IsExpired() && piggyBankModule.GetItem() != null;
        }

        IEnumerator TimerChore()
        {
            while (true)
            {
                var text = piggyBankModule.GetRemainTimeText();
                // An empty text ends the loop after a visibility check.
                if (text.IsNullOrEmpty())
                {
                    RefreshVisible();
                    yield break;
                }
                TimeText.SetText(text);
                yield return WaitFor.GameSeconds(1);
            }
        }
    }
}
