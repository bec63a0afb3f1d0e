/*
 * A dialog that animates coins being added to the piggy bank. It first shows curValue, then after
 * its in animation counts up to curValue + addValue over one second, waits half a second and
 * closes itself.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Shows coins going into the piggy bank: the bar fills from cur to cur + add on the bank's
    /// eased scale (min marks the buyable amount, max the full bank), then the dialog closes.
    /// </summary>
    public class PiggyBankResultDialog : Dialog
    {
        const float FILL_DURATION = 1f;

        public override string PrefabName { get { return "UI/PiggyBankResultDialog"; } }

        int minValue, maxValue, curValue, addValue;
        Image fill;
        Text coinNum;

        protected override bool OnSetup(RectTransform parentTr)
        {
            if (!base.OnSetup(parentTr))
                return false;

            fill = Tr.FindChildByPath<Image>("Progress/Fill Area/Fill");
            coinNum = Tr.FindChildByPath<Text>("Progress/CoinNum");
            // Shows the starting amount before the in animation plays.
            SetValue(curValue);
            return true;
        }

        protected override IEnumerator InAnimation()
        {
            yield return base.InAnimation();
            // The fill starts only after the in animation has finished.
            SetTimerChore(Chore.Execute(FillChore()));
        }

        IEnumerator FillChore()
        {
            SoundModule.PlaySound("Match3BonusGoldAppear");
            var tracker = TimeTracker.Create(FILL_DURATION, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                // Each frame shows cur plus the eased share of add, rounded to whole coins.
                SetValue(curValue + Mathf.RoundToInt(addValue * Easing.CubicOut(tracker.IntervalRate01)));
                yield return WaitFor.Update();
            }
            // The value is set once more after the loop, so the final amount is exact whatever the
            // last frame's rate was.
            SetValue(curValue + addValue);

            yield return WaitFor.GameSeconds(0.5f);
            Cancel(DialogCancelType.None);
            Close();
        }

        void SetValue(int value)
        {
            // Both amounts are scaled to the full bank. For example, min 300, max 1000 and value
            // 450 pass 0.45 and 0.3 to PiggyBarEase.
            fill.fillAmount = PiggyBankModule.PiggyBarEase((float)value / maxValue, (float)minValue / maxValue);
            // "###,##0" groups thousands with the current culture's separator and always shows at
            // least one digit: 1234 gives "1,234" and 0 gives "0".
            coinNum.SetText(value.ToString("###,##0"));
        }

        public static PiggyBankResultDialog Show(int min, int max, int cur, int add, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new PiggyBankResultDialog { minValue = min, maxValue = max, curValue = cur, addValue = add, Options = options };
            DialogModule.Show(dialog);
            return dialog;
        }
    }
}
