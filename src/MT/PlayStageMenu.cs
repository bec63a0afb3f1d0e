/*
 * Runs the town's play-stage button: it shows the current main stage number and a difficulty
 * frame, slides the button in and out vertically, and turns a press into a request to open a
 * stage. A click and a PlayCurrentStageCall both go through PlayStageImpl. PlayStageImpl first
 * handles passing the last main stage, then makes sure a heart can be used, and only then
 * dispatches StageSelectionCanvasController.OpenStageCall. While the menu is visible, a chore
 * rotates the infinite-booster notice over the three images collected in OnSetup.
 */
using System.Collections.Generic;
using Melvezo;
using Melvezo.Core;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// [UIRoot/TownMenuCanvas/PlayStage]
    /// 메뉴 모듈
    /// </summary>
    public class PlayStageMenu : MenuEntity
    {
        #region Scene/Prefab References
        /// <summary>[UIRoot/TownMenuCanvas/PlayStage]</summary>
        [SceneObject("UIRoot/TownMenuCanvas/PlayStage")]
        public override RectTransform RectTr { get; protected set; }
        /// <summary>[UIRoot/TownMenuCanvas/PlayStage/PlayBtn]</summary>
        [SceneObject("UIRoot/TownMenuCanvas/PlayStage/PlayBtn")]
        public override Button Button { get; protected set; }
        /// <summary>[UIRoot/TownMenuCanvas/PlayStage/Text]</summary>
        [SceneObject("UIRoot/TownMenuCanvas/PlayStage/Text")]
        Text stageText;

        /// <summary>[UIRoot/TownMenuCanvas/PlayStage/HardLevelFrame]</summary>
        [SceneObject("UIRoot/TownMenuCanvas/PlayStage/HardLevelFrame")]
        RectTransform hardLevelFrame;
        
        [SceneObject("UIRoot/TownMenuCanvas/PlayStage/Icon_InfiniteItem")]
        RectTransform infiniteItemTr;
        #endregion

        /// <summary>
        /// OnSetup fills this with img_infiniteitem_1, _2 and _3 in that order. The list goes to
        /// the rotation chore, together with infiniteItemTr, each time the menu becomes visible.
        /// </summary>
        List<RectTransform> infiniteItemImage = new List<RectTransform>();

        #region Injected Modules
        [Injection]
        StageProgressModule stageProgressModule;
        #endregion
        
        #region Managed Fields
        [Managed]
        Chore infiniteBoosterChore = null;
        #endregion

        #region Menu Implementations
        public override MenuType MenuType { get { return MenuType.PlayStage; } }
        #endregion

        #region Messages
        public class PlayCurrentStageCall : MessageBase { }
        public class CurrentStageUpdated : MessageBase { }
        #endregion

        protected override bool OnSetup()
        {
            // Each visibility check cleans up the previous chore before anything else. Turning
            // visible again therefore restarts the rotation instead of adding a second one, and
            // hiding leaves no chore running. The requested value is returned unchanged.
            CheckVisibleCondition = (value) =>
            {
                Smart.Cleanup(ref infiniteBoosterChore);
                if (value)
                {
                    infiniteBoosterChore = Chore.Execute(TownUtility.RotatedInfiniteBoosterNoticeChore(infiniteItemTr, infiniteItemImage));
                    return true;
                }

                return false;
            };

            // 앞 부터 최대 크기로 출력
            infiniteItemImage.Add(infiniteItemTr.FindChildByName<RectTransform>("img_infiniteitem_1"));
            infiniteItemImage.Add(infiniteItemTr.FindChildByName<RectTransform>("img_infiniteitem_2"));
            infiniteItemImage.Add(infiniteItemTr.FindChildByName<RectTransform>("img_infiniteitem_3"));

            // Fills the label and difficulty frame right away, without waiting for a
            // CurrentStageUpdated message.
            UpdateVisual();

            return base.OnSetup();
        }

        [Handler(ObjectName = "TownMenuCanvas/PlayStage", Scheme = ChoreScheme.Single)]
        private System.Collections.IEnumerator Handler(InputAssistant.Clicked msg)
        {
            if (IsVisible == false)
                yield break;

            SoundModule.PlaySound("ButtonClick");
            SelectedMsg.Dispatch();

            // This tutorial step ends on every accepted press, even when the play flow later stops
            // at login, all-clear or the heart check.
            new TownTutorial.FinishCall() { Kind = TownTutorial.Kind.StagePlayButtonFocusStartForced }.Dispatch();

            yield return PlayStageImpl();
        }

        [Handler(Scheme = ChoreScheme.Single)]
        private System.Collections.IEnumerator Handler(PlayCurrentStageCall call)
        {
            yield return PlayStageImpl();
        }

        [Handler]
        private void Handler(CurrentStageUpdated msg)
        {
            UpdateVisual();
        }

        #region ShowHideAnimation
        protected override void Show()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(20);
        }

        protected override void Hide()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(-140);
        }

        protected override System.Collections.IEnumerator ShowAnimation()
        {
            // Always starts from the hidden y of -140, whatever the current position, and keeps
            // the current x. LerpUnclamped lets an eased value above 1 carry the button past y =
            // 20 before it settles.
            var from = RectTr.anchoredPosition.OverrideY(-140);
            var to = RectTr.anchoredPosition.OverrideY(20);

            var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                var t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            // Snaps to the target because the loop can end before any frame lands exactly on t =
            // 1.
            RectTr.anchoredPosition = to;
        }

        protected override System.Collections.IEnumerator HideAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideY(20);
            var to = RectTr.anchoredPosition.OverrideY(-140);

            // Twice as fast as showing, and linear: at rate 0.5 the y is -140 * 0.5 + 20 * 0.5 =
            // -60.
            var tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                var t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }
        #endregion

        #region Un-handler Functions
        void UpdateVisual()
        {
            stageText.SetText(SyncResources.StageNumber.ToString());

            StageRow row = GameDB.FindStage(SyncResources.StageNumber);
            // The frame is active only when the row for the current stage counts as difficult, and
            // hidden otherwise.
            hardLevelFrame.SetActive(GameDB.IsDifficultStage(row));
        }

        System.Collections.IEnumerator PlayStageImpl()
        {
            // A number above the main limit means every main stage is cleared. With a limit of
            // 500, StageNumber 501 enters this branch and 500 does not.
            if (SyncResources.StageNumber > stageProgressModule.MainStageNumberLimit)
            {
                // AllClear에 도달해서 다음 스테이지가 없는 경우, 기존 스테이지를 반복 플레이 할 수 있도록 한다.
                var ret = ConnectionModule.WaitForLoginReturn(true);
                yield return ret;

                if (!ret.Value)
                    yield break;

                // StageNumber is read again after the login wait. If it now falls within the
                // limit, the flow goes on below as a normal stage play.
                if (SyncResources.StageNumber > stageProgressModule.MainStageNumberLimit)
                {
                    ClosableDialog dialog = ClosableDialog.Show(I18N.GetText("desc_levelAllClear_01"),
                        I18N.GetText("desc_levelAllClear_03") + "\n" + I18N.GetText("desc_levelAllClear_04"),
                        I18N.GetText("btn_startRunwayLevel"), DialogOptions.AutoClose);

                    yield return DialogEx.WaitForClose(dialog);

                    // Only a confirmed dialog starts repeat play. In either case no main stage is
                    // opened.
                    if (dialog.IsConfirmed)
                    {
                        PlayRepeatStageMenu.PlayCurrentStageCall repeatCall = new PlayRepeatStageMenu.PlayCurrentStageCall();
                        repeatCall.Dispatch();
                    }

                    yield break;
                }
            }

            // Without a usable heart, a purchase is offered. result turns true only in the success
            // callback, so a failed or cancelled purchase ends the flow here.
            if (!Heart.CanUse(1))
            {
                var result = false;

                System.Action funcOnSuccess = () =>
                {
                    result = true;
                    SoundModule.PlaySound("AddLife");
                };

                yield return Heart.Buy(funcOnSuccess);

                if (!result)
                    yield break;
            }

            // Reached only when the all-clear branch did not apply and one heart is usable or was
            // just bought.
            var call = new StageSelectionCanvasController.OpenStageCall();
            call.StageNumber = SyncResources.StageNumber;
            call.Group = "Main";
            call.Dispatch();
        }
        #endregion
    }
}
