/*
 * Spawns the result canvas from the prefab pool and moves it through the steps held in step: 0
 * after setup, 1 for the money box, 2 for the summary and 3 once OK is taken. Each step's
 * animation runs as a chore, and starting a new step cleans up the running one. Every frame,
 * Update counts the shown gold toward the gold passed to Set. The star and ticket counters go back
 * to tracking only at the end of the OK handler, just before Ended.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// The stage clear result, step by step: the first NextStep shows the money box
    /// (MoneyboxDisplaying), whose gold counts up to Set's value; ShowSkip offers a skip
    /// (Skipped); the second NextStep shows the summary, whose OK hides it (ResultSummaryHiding)
    /// and ends it (Ended).
    /// </summary>
    public class StageResultCanvas : ResettableEntity<bool, int>
    {
        public class MoneyboxDisplaying : MessageBase { }
        public class Skipped : MessageBase { }
        public class ResultSummaryHiding : MessageBase { }
        public class Ended : MessageBase { }

        private const float COUNT_SPEED = 2000f;

        private RectTransform canvasTr;
        private Text goldText;
        private int step;
        private float shownGold;
        private int gold;
        private Chore chore;

        protected override bool OnSetup(bool isMain, int lastEventTicket)
        {
            var go = PrefabPool.Spawn("UI/StageResultCanvas", "UIRoot", "StageResultCanvas");
            if (go == null)
                return false;
            canvasTr = go.transform.RectTransform();
            goldText = canvasTr.FindChildByPath<Text>("Moneybox/GoldText");
            canvasTr.FindChildByPath<RectTransform>("Moneybox").SetActive(false);
            canvasTr.FindChildByPath<RectTransform>("SkipButton").SetActive(false);
            canvasTr.FindChildByPath<RectTransform>("Summary").SetActive(false);
            var ticket = canvasTr.FindChildByPath<RectTransform>("Summary/EventTicket");
            // The ticket line shows only on a main stage with at least one ticket, but its text is
            // set either way.
            ticket.SetActive(isMain && 0 < lastEventTicket);
            ticket.FindChildByPath<Text>("Text").SetText(lastEventTicket.ToString());
            step = 0;
            gold = 0;
            shownGold = 0f;
            goldText.SetText("0");
            return true;
        }

        protected override void OnCleanup()
        {
            Smart.Cleanup(ref chore);
            if (canvasTr != null)
                PrefabPool.Despawn(canvasTr.gameObject);
            canvasTr = null;
        }

        public override void Update()
        {
            if (shownGold < gold)
            {
                // At 2000 per second, a 0.02 s frame adds 40, so a target of 100 goes 0, 40, 80,
                // 100 and stops at gold.
                shownGold = Mathf.Min(gold, shownGold + COUNT_SPEED * Time.deltaTime);
                goldText.SetText(((int)shownGold).ToString());
            }
        }

        public void Set(int gold)
        {
            this.gold = gold;
        }

        public void NextStep()
        {
            step++;
            // The previous step's chore is stopped here, so starting the summary during the money
            // box zoom-in cuts that animation short.
            Smart.Cleanup(ref chore);
            // From the third call on, step only rises and no chore starts, and the OK handler then
            // ignores presses because step is past 2.
            if (step == 1)
                chore = Chore.Execute(ShowMoneybox());
            else if (step == 2)
                chore = Chore.Execute(ShowSummary());
        }

        public void ShowSkip()
        {
            canvasTr.FindChildByPath<RectTransform>("SkipButton").SetActive(true);
        }

        private IEnumerator ShowMoneybox()
        {
            var moneybox = canvasTr.FindChildByPath<RectTransform>("Moneybox");
            moneybox.SetActive(true);
            yield return DialogAnimation.ZoomIn(moneybox, null);
            new MoneyboxDisplaying().Dispatch();
        }

        private IEnumerator ShowSummary()
        {
            canvasTr.FindChildByPath<RectTransform>("SkipButton").SetActive(false);
            // The counter jumps to the final value, so Update stops counting and both gold texts
            // agree.
            shownGold = gold;
            goldText.SetText(gold.ToString());
            var summary = canvasTr.FindChildByPath<RectTransform>("Summary");
            summary.FindChildByPath<Text>("GoldText").SetText(gold.ToString());
            summary.SetActive(true);
            yield return DialogAnimation.ZoomIn(summary, null);
        }

        [Handler("StageResultCanvas/SkipButton")]
        private void Handler_Skip(InputAssistant.Clicked msg)
        {
            canvasTr.FindChildByPath<RectTransform>("SkipButton").SetActive(false);
            new Skipped().Dispatch();
        }

        [Handler("StageResultCanvas/Summary/OkButton", ChoreScheme.Single)]
        private IEnumerator Handler_Ok(InputAssistant.Clicked msg)
        {
            // OK counts only on the summary step after its zoom-in chore has finished, and the
            // step++ below makes a second press do nothing.
            if (step != 2 || chore != null && chore.IsExecuting)
                yield break;
            step++;
            SoundModule.PlaySound("ButtonClick");
            new ResultSummaryHiding().Dispatch();
            yield return DialogAnimation.ZoomOut(canvasTr.FindChildByPath<RectTransform>("Summary"), null, true);
            // The clear held the star and ticket counters at their counts before it; they follow the player's again.
            EntitySystem.Get<StarStatus>()?.SetTrackMode(true);
            EntitySystem.Get<EventTicketStatus>()?.SetTrackMode(true);
            new Ended().Dispatch();
        }
    }
}
