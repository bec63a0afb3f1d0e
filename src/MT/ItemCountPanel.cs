/*
 * Counts how many butterflies or power-up bombs were used in the current stage, shown on a panel
 * taken from a prefab pool. Mode must be set before Setup; None makes setup fail. Each matching
 * use message queues one bounce. A single chore works through the queue and steps the displayed
 * number up toward the live count. When the remaining-turn step finishes, the panel slides off to
 * the left.
 */
using System.Collections;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    using Melvezo;

    public class ItemCountPanel : ResettableEntity<RectTransform>
    {
        [PrefabPool("UI/ItemCountPanel", DoNotInitializeTransform = true)]
        private RectTransform panelTr = null;
        [PrefabPool("UI/ItemCountPanel", ChildPath = "ValueText")]
        private Text valueText = null;
        [PrefabPool("UI/ItemCountPanel", ChildPath = "Icon/butterfly")]
        private Image butterflyIconImage = null;
        [PrefabPool("UI/ItemCountPanel", ChildPath = "Icon/powerupitem")]
        private Image powerUpItemIconImage = null;
        [Injection] private StageData stageData = null;
        [Injection] private CostumeDesignEventModule costumeDesignEventModule = null;

        public enum CountType
        {
            None = 0,
            Butterfly,
            PowerUpItem,
        }
        /// <summary>
        /// Chooses the icon, which use message triggers a bounce, and where GetCount reads from.
        /// </summary>
        public CountType Mode;

        protected override bool OnSetup(RectTransform parentTr)
        {
            if (Mode == CountType.None)
            {
                return false;
            }

            // Passing false keeps the local layout instead of the world position when the pooled
            // panel is reparented.
            panelTr.SetParent(parentTr, false);
            valueText.SetText("0");
            // The bounce changes these scales, so they are reset for a fresh setup.
            panelTr.localScale = Vector3.one;
            valueText.transform.localScale = Vector3.one;
            butterflyIconImage.SetActive(Mode == CountType.Butterfly);
            powerUpItemIconImage.SetActive(Mode == CountType.PowerUpItem);
            bounceAnimationChore = Chore.Create(BounceAnimationChore);
            return true;
        }

        protected override void OnCleanup()
        {
            Smart.Cleanup(ref bounceAnimationChore);
        }

        private Chore bounceAnimationChore;

        /// <summary>
        /// Number of bounces queued but not yet played. Bounce raises it and the chore lowers it.
        /// </summary>
        private int bounceCount = 0;

        /// <summary>
        /// Each pass takes one bounce and shows GetCount() minus the bounces still queued, so the
        /// number climbs one step per bounce. Example: count 5 with 3 queued shows 3, then 4, then
        /// 5. The interval is 0.1 s while more than one bounce is still queued and 0.3 s near the
        /// end. It is recomputed every frame, because Bounce can add to the queue while the chore
        /// is running. Power-up mode waits 0.5 s before starting.
        /// </summary>
        private IEnumerator BounceAnimationChore()
        {
            if (Mode == CountType.PowerUpItem)
            {
                yield return WaitFor.Seconds(0.5f);
            }

            while (bounceCount > 0)
            {
                float intervalRate01 = 0f;
                bounceCount--;
                valueText.SetText((GetCount() - bounceCount).ToString());

                while (intervalRate01 < 1f)
                {
                    float interval = bounceCount > 1 ? 0.1f : 0.3f;
                    intervalRate01 = Mathf.Clamp01(intervalRate01 + Time.deltaTime / interval);
                    float t = Easing.CircOut(intervalRate01);
                    float pingpongTime = Mathf.PingPong(t, 0.5f) * 2;
                    // LerpUnclamped peaks at 1.25 on x and y halfway through the eased pass,
                    // leaving z at 1.
                    Vector3 scale = Vector3.LerpUnclamped(Vector3.one, new Vector3(1.25f, 1.25f, 1f), pingpongTime);
                    panelTr.localScale = scale;
                    valueText.transform.localScale = scale;
                    yield return WaitFor.Update();
                }
                panelTr.localScale = Vector3.one;
                valueText.transform.localScale = Vector3.one;
            }
        }

        [Handler]
        private void Handler(ButterflyBomb.FlightStart msg)
        {
            if (Mode == CountType.Butterfly)
            {
                Bounce();
            }
        }

        [Handler]
        private void Handler(BombTile.Used msg)
        {
            if (Mode == CountType.PowerUpItem)
            {
                Bounce();
            }
        }

        [Handler]
        private IEnumerator Handler(StageFinishDirect.RemainTurnUseStepFinished msg)
        {
            RectTransform parentTr = (RectTransform)panelTr.parent;
            RectTransform rootTr = (RectTransform)parentTr.parent;

            // Example: a root xMin of -540 and a parent xMin of -500 give -40.
            float safeAreaLeft = rootTr.rect.xMin - parentTr.rect.xMin;

            Vector2 fromPos = panelTr.anchoredPosition;
            // Moves the panel one and a half widths past the left edge, adjusted by the safe-area
            // offset. Example: width 200 and offset -40 give x = -340.
            Vector2 toPos = panelTr.anchoredPosition.OverrideX(-panelTr.rect.size.x * 1.5f + safeAreaLeft);
            var tracker = TimeTracker.Create(0.7f, ClockType.UnityFrameTime);

            while (tracker.IsIntervalOver == false)
            {
                // QuintIn starts slowly and speeds up over the 0.7 s slide. The final assignment
                // snaps the panel to the exact end position.
                float t = Easing.QuintIn(tracker.IntervalRate01);
                panelTr.anchoredPosition = Vector3.LerpUnclamped(fromPos, toPos, t);
                yield return WaitFor.Update();
            }
            panelTr.anchoredPosition = toPos;
        }

        private void Bounce()
        {
            bounceCount++;

            // Only the first queued bounce starts the chore. Later ones are picked up by its
            // running loop.
            if (bounceAnimationChore.IsExecuting == false)
            {
                bounceAnimationChore.Execute();
            }
        }

        /// <summary>
        /// Mode None returns 0.
        /// </summary>
        private int GetCount()
        {
            if (Mode == CountType.Butterfly)
            {
                return stageData.UsedButterflyCountOnStage;
            }
            else if (Mode == CountType.PowerUpItem)
            {
                return costumeDesignEventModule.UsedBombCountOnStage;
            }

            return 0;
        }
    }
}
