/*
 * A star counter shown on the player status canvas, built on StatusEntity's visibility state
 * machine. Its UI parts are bound through SceneObject paths. In track mode the shown value comes
 * from SyncResources.Star and refreshes on star item updates. Otherwise it shows a value passed to
 * SetTrackMode. A click while visible plays a sound, dispatches Selected, and opens a description
 * dialog. FlyToTarget spawns staggered copies of the star icon that arc toward a target and play
 * an arrival effect there.
 */
using Melvezo;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class StarStatus : StatusEntity
    {
        [SceneObject("UIRoot/PlayerStatusCanvas/StarStatus")    ] public override RectTransform RectTr { get; protected set; }
        [SceneObject("UIRoot/PlayerStatusCanvas/StarStatus")    ] public override Button Button { get; protected set; }
        [SceneObject("UIRoot/PlayerStatusCanvas/StarStatus/Text")] private Text starText;
        [SceneObject("UIRoot/PlayerStatusCanvas/StarStatus/Image")] private RectTransform starImageTr;
        /// <summary>
        /// Gap between successive stars launched by one FlyToTarget call.
        /// </summary>
        private const float STAR_FLYING_DELAY = 0.15f;
        private const float STAR_FLYING_DURATION = 0.85f;

        public override StatusType StatusType { get { return StatusType.Star; } }
        public bool IsTrackMode { get; private set; }
        public int Star { get; private set; }



        /// <summary>
        /// Track mode is set before base setup, so the text already holds the synced star count
        /// when the widget first shows.
        /// </summary>
        protected override bool OnSetup()
        {
            SetTrackMode(true);
            return base.OnSetup();
        }

        #region Message Handlers

        [Handler("PlayerStatusCanvas/StarStatus", ChoreScheme.Single)]   private IEnumerator Handler(InputAssistant.Clicked msg)
        {
            // Clicks are ignored while the widget is hidden or hiding out.
            if (IsVisible == false)
                yield break;

            SoundModule.PlaySound("ButtonClick");

            SelectedMsg.Dispatch(null);

            yield return ShowNoticeDialog();
        }
        [Handler] private void Handler(Inventory.ItemUpdated msg)
        {
            // Only star items trigger a refresh. In non-track mode the refresh simply re-renders
            // the stored custom value.
            if (msg.Type == Common.ServerItemType.Star)
                UpdateValue();
        }

        #endregion

        /// <summary>
        /// Starts one flight per star, each delayed by index × 0.15 s, and waits until all have
        /// finished. For count = 3 the delays are 0, 0.15 and 0.30 s, so the last star lands about
        /// 1.15 s after the call. A count of zero or less returns at once.
        /// </summary>
        public IEnumerator FlyToTarget(RectTransform targetTr, int count)
        {
            if (count <= 0)
                yield break;

            List<ChoreSignal> choreSignal = new List<ChoreSignal>();
            for (int i = 0; i < count; ++i)
            {
                Chore chore=Chore.Execute(FlyToTargetImpl(targetTr, i * STAR_FLYING_DELAY));
                choreSignal.Add(WaitFor.Chore(chore));
            }
            yield return WaitFor.All(choreSignal);
        }

        public override RectTransform GetIconTransform() { return starImageTr.RectTransform(); }

        public void SetTrackMode(bool isTrackMode, int customValue = 0)
        {
            this.IsTrackMode = isTrackMode;
            // In track mode, customValue is overwritten by the synced value in UpdateValue
            // straight away.
            this.Star = customValue;
            UpdateValue();
        }



        protected override IEnumerator ShowAnimation()
        {
            // Only Y changes. The widget drops from 70 to -20 over 0.3 s, and BackOut easing may
            // carry it past -20 before it settles. The final assignment snaps it exactly to -20.
            Vector2 from = RectTr.anchoredPosition.OverrideY(70f);
            Vector2 to = RectTr.anchoredPosition.OverrideY(-20f);

            var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                var t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }
            RectTr.anchoredPosition = to;
        }

        protected override IEnumerator HideAnimation()
        {
            // Mirror of ShowAnimation: a linear 0.15 s rise back to y = 70, keeping the current X.
            Vector2 from = RectTr.anchoredPosition.OverrideY(-20f);
            Vector2 to = RectTr.anchoredPosition.OverrideY(70f);

            var tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                var t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }
            RectTr.anchoredPosition = to;
        }

        private void UpdateValue()
        {
            if (IsTrackMode)
                Star = SyncResources.Star;

            if (starText != null)
                starText.SetText(Star.ToString());
        }
        private IEnumerator ShowNoticeDialog()
        {
            // Town canvas input stays blocked for as long as the dialog is open and is released
            // after it closes.
            TownCanvasController.SetBlockStatus(true);

            var dialog = ImagePrefabDialog.Show("UI/StarDescDialog", DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
            yield return DialogEx.WaitForClose(dialog);

            TownCanvasController.SetBlockStatus(false);
        }
        private IEnumerator FlyToTargetImpl(RectTransform targetTr, float delay = 0f)
        {
            if (0f < delay)
                yield return WaitFor.Seconds(delay);

            SoundModule.PlaySound("QuestStarFlyBegin");

            // The flying star is a copy placed under the icon's parent, so the real icon stays in
            // place.
            RectTransform cloned = Object.Instantiate(starImageTr, starImageTr.parent);
            Vector3 positionFrom = starImageTr.position;
            // The start size is 1.5 times the icon's size, scaled by the widget's own local scale,
            // so the copy begins larger than the icon looks.
            Vector2 sizeFrom = new Vector2(cloned.sizeDelta.x * RectTr.localScale.x * 1.5f, cloned.sizeDelta.y * RectTr.localScale.y * 1.5f);
            float diffMagnitude = (targetTr.position - positionFrom).magnitude;

            var tracker = TimeTracker.Create(STAR_FLYING_DURATION, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                // 위치
                float t = Easing.Linear(tracker.IntervalRate01);
                // The lerp reads targetTr.position on every frame, so the star follows a target
                // that moves during the flight.
                cloned.position = Vector3.LerpUnclamped(positionFrom, targetTr.position, t);

                // y축 움직임
                float t2 = Easing.BackOut(Mathf.PingPong(tracker.IntervalRate01, 0.5f));
                // PingPong(rate, 0.5) climbs from 0 to 0.5 at mid-flight and falls back, so the
                // sideways arc grows and then shrinks. The arc is scaled by the start-to-target
                // distance d: with d = 200 and eased value e, the offset is (-100e, 50e).
                cloned.position += new Vector3(t2 * -(diffMagnitude * 0.5f), t2 * (diffMagnitude / 4), 0f);

                // 사이즈
                float t3 = Easing.Linear(tracker.IntervalRate01);
                cloned.sizeDelta = Vector2.LerpUnclamped(sizeFrom, targetTr.sizeDelta, t3);

                yield return WaitFor.Update();
            }

            // 별 도착 파티클
            Object.Destroy(cloned.gameObject);

            // The effect is spawned under the status canvas path. Its layer and position are then
            // forced, so it renders with the UI at the target.
            FXPlayer effect = FXPlayer.PlayOneShot("FX/Prefab/Fx_coin_get_01", targetTr.position, 1f, 0f, 1f, "UIRoot/PlayerStatusCanvas");
            if (effect != null)
            {
                effect.Fx.SetLayer("UI");
                effect.Fx.position = targetTr.position;
            }

            SoundModule.PlaySound("QuestStarFlyEnd");
        }
    }
}
