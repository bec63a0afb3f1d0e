/*
 * Drives the tailor event progress panel. Setup fills the gauge, the stage text and the reward
 * checks from the win count, and records the panel's shown X. ShowTween and HideTween slide the
 * panel in from, or out to, HIDDEN_OFFSET_X beyond that X. ShowTooltip shows one reward tooltip
 * for a while. Each animation runs as a Chore held in a field that is cleaned up before a new one
 * starts, so at most one slide and one tooltip timer run at a time. Setup must run before the
 * tweens or Clear, because they all rely on shownX.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// The tailor class event's progress beside the stage prepare dialog: wins so far against
    /// the reward steps (2, 6 and 12 wins), reward icons TailorEventReward1..3 with a tooltip
    /// each, and a mannequin that can animate.
    /// </summary>
    public class TailoringClassProgress : MonoBehaviour
    {
        /// <summary>
        /// Win counts at which rewards 1 to 3 are earned; the last entry is the gauge's full value.
        /// </summary>
        static readonly int[] REWARD_WIN_COUNTS = { 2, 6, 12 };
        const float TWEEN_DURATION = 0.3f;
        const float HIDDEN_OFFSET_X = 600f;

        Chore tweenChore;
        Chore tooltipChore;
        float shownX;

        public void Setup(int winCount, int stageNumber)
        {
            // With winCount 4 the fill is 4/12, the text reads "4/12" and only reward 1 is
            // checked. With winCount 15 the panel shows "12/12" and a full gauge.
            var last = REWARD_WIN_COUNTS[REWARD_WIN_COUNTS.Length - 1];
            transform.FindChildByPath<Image>("Gauge/Fill").fillAmount = Mathf.Clamp01((float)winCount / last);
            transform.FindChildByPath<Text>("Gauge/Text").SetText($"{Mathf.Min(winCount, last)}/{last}");
            transform.FindChildByPath<Text>("StageText").SetText(stageNumber.ToString());
            for (int i = 0; i < REWARD_WIN_COUNTS.Length; ++i)
            {
                transform.FindChildByPath<RectTransform>($"TailorEventReward{i + 1}/Check").SetActive(REWARD_WIN_COUNTS[i] <= winCount);
                transform.FindChildByPath<RectTransform>($"Tooltip{i + 1}").SetActive(false);
            }
            // Recorded at Setup, so Setup should run while the panel sits at its shown place; both
            // slides are measured from this X.
            shownX = transform.RectTransform().anchoredPosition.x;
        }

        public void Clear()
        {
            // Stops a slide midway and snaps the panel back to its shown X. It also stops a
            // tooltip timer, which leaves a visible tooltip as it is.
            Smart.Cleanup(ref tweenChore);
            Smart.Cleanup(ref tooltipChore);
            var tr = transform.RectTransform();
            tr.anchoredPosition = tr.anchoredPosition.OverrideX(shownX);
        }

        public void EnableTorsoAnimation(bool enable)
        {
            var torso = transform.FindChildByPath<Animator>("Torso");
            if (torso != null)
                torso.enabled = enable;
        }

        public void ShowTween()
        {
            Smart.Cleanup(ref tweenChore);
            // The slide in uses BackOut, so the panel passes shownX slightly and settles back; the
            // slide out is linear.
            tweenChore = Chore.Execute(Slide(shownX + HIDDEN_OFFSET_X, shownX, Easing.BackOut));
        }

        public void HideTween()
        {
            Smart.Cleanup(ref tweenChore);
            tweenChore = Chore.Execute(Slide(shownX, shownX + HIDDEN_OFFSET_X, Easing.Linear));
        }

        /// <summary>
        /// Shows the tooltip of reward index (1 to 3) for two seconds, hiding the others.
        /// </summary>
        public void ShowTooltip(int index)
        {
            Smart.Cleanup(ref tooltipChore);
            tooltipChore = Chore.Execute(TooltipChore(index));
        }

        IEnumerator Slide(float fromX, float toX, System.Func<float, float> easing)
        {
            var tr = transform.RectTransform();
            var tracker = TimeTracker.Create(TWEEN_DURATION, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                // LerpUnclamped lets an easing that goes past 1 carry the panel beyond toX.
                tr.anchoredPosition = tr.anchoredPosition.OverrideX(Mathf.LerpUnclamped(fromX, toX, easing(tracker.IntervalRate01)));
                yield return WaitFor.Update();
            }
            // Setting toX once the interval is over makes the panel end exactly there, even if the
            // last frame's rate stopped short of 1.
            tr.anchoredPosition = tr.anchoredPosition.OverrideX(toX);
        }

        IEnumerator TooltipChore(int index)
        {
            for (int i = 1; i <= REWARD_WIN_COUNTS.Length; ++i)
                transform.FindChildByPath<RectTransform>($"Tooltip{i}").SetActive(i == index);

            // A new ShowTooltip cleans up this chore, so an earlier timer never hides a later
            // tooltip; the loop above has already hidden the earlier one.
            yield return WaitFor.GameSeconds(2f);
            transform.FindChildByPath<RectTransform>($"Tooltip{index}").SetActive(false);
        }
    }
}
