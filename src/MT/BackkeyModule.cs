/*
 * Handles an Escape press by closing at most one open piece of UI, with the checks chosen by app
 * state. In Town the handler walks TOWN_PROCESS_ORDER and in Stage STAGE_PROCESS_ORDER. For each
 * entry it calls one Process method and stops at the first that returns true. Each Process method
 * inspects scene objects or module state and, when it applies, dispatches a message rather than
 * closing anything itself. The quit check alone is a coroutine that the handler waits on before
 * reading its result.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using DestMath;
using UnityEngine;
using MT.Model;

namespace MT
{
    public class BackKeyModule : Module
    {
        /// <summary>
        /// Kinds of checks a back press can run; the order they run in comes from the two lists
        /// below, not from these enum values.
        /// </summary>
        public enum ProcessType
        {
            Dialog,
            CostumDialog,
            Wardrobe,
            WorldMap,
            QuitGame,
            StageItem,
            BGMPlayer,
        }

        /// <summary>
        /// Root under which ProcessWorldMap searches for the "WorldMap" child by name on every
        /// press.
        /// </summary>
        [SceneObject("2DRoot")]
        private Transform rootTr;

        [SceneObject("UIRoot/CustomDialogCanvas")]
        private Transform costumeDialogCanvasTr;

        [SceneObject("UIRoot/RunwayCanvas")]
        private Transform runwayCanvasTr;

        [SceneObject("UIRoot/BGMPlayerCanvas")]
        private Transform bgmPlayerCanvasTr;

        /// <summary>
        /// This object and the two exit buttons below decide, in ProcessWardrobe, whether Escape
        /// leaves screenshot mode or is swallowed.
        /// </summary>
        [SceneObject("UIRoot/RunwayCanvas/ScreenshotMode")]
        private Transform screenshotModeTr;

        [SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/DefaultMenu/ExitButton")]
        private Transform screenshotDefaultExitButtonTr;

        [SceneObject("UIRoot/RunwayCanvas/ScreenshotMode/CutsceneMenu/ExitButton")]
        private Transform screenshotCutsceneExitButtonTr;

        /// <summary>
        /// The BGM player is checked before dialogs, and the quit prompt comes last, so it opens
        /// only when every earlier check returned false. For example, with only the wardrobe open,
        /// BGMPlayer, Dialog and CostumDialog return false and Wardrobe handles the press.
        /// </summary>
        private static readonly List<ProcessType> TOWN_PROCESS_ORDER = new List<ProcessType>()
        {
            ProcessType.BGMPlayer,
            ProcessType.Dialog,
            ProcessType.CostumDialog,
            ProcessType.Wardrobe,
            ProcessType.WorldMap,
            ProcessType.QuitGame,
        };

        /// <summary>
        /// A dialog is closed first; otherwise StageItem runs, and it always returns true.
        /// </summary>
        private static readonly List<ProcessType> STAGE_PROCESS_ORDER = new List<ProcessType>()
        {
            ProcessType.Dialog,
            ProcessType.StageItem,
        };

        [Handler(KeyCode.Escape, ChoreScheme.SingleManaged)]
        IEnumerator Handler(InputModule.KeyDowned msg)
        {
            // The click sound plays before the enable check, so it is heard even when the press is
            // then ignored.
            SoundModule.PlaySound("ButtonClick");

            if (!IsBackKeyEnable())
                yield break;

            var appState = GameSystem.FindModule<AppStateModule>();

            // 각 상태마다 한 번만 실행.
            // 해당 하는 패스가 실제로 실행 됐는 가에 관계 없이, 실행 해야 하는 것들만 실행하고 한 번만 실행.
            List<ProcessType> checkProcessList;
            switch (appState.CurrentState)
            {
                case AppStateModule.State.Town:
                    checkProcessList = TOWN_PROCESS_ORDER;
                    break;

                case AppStateModule.State.Stage:
                    checkProcessList = STAGE_PROCESS_ORDER;
                    break;

                // Any other app state runs no check at all.
                default:
                    yield break;
            }

            // 순차대로 각 패스 확인.
            foreach (var processType in checkProcessList)
            {
                var result = false;
                switch (processType)
                {
                    case ProcessType.Dialog:
                        result = ProcessDialog();
                        break;
                    case ProcessType.CostumDialog:
                        result = ProcessCostumDialog();
                        break;
                    case ProcessType.Wardrobe:
                        result = ProcessWardrobe();
                        break;
                    case ProcessType.WorldMap:
                        result = ProcessWorldMap();
                        break;
                    case ProcessType.QuitGame:
                        // 게임 종료는 프로세스의 마지막에만 있음.
                        var chore = ChoreReturn.Call<bool>(ProcessQuitGame());
                        yield return chore;
                        result = chore.Value;
                        break;
                    case ProcessType.StageItem:
                        result = ProcessStageItem();
                        break;
                    case ProcessType.BGMPlayer:
                        result = ProcessBGMPlayer();
                        break;
                }

                // 만일 위 패스에서 한 번이라도 성공했다면, 다음 것은 실행하지 않고 끝낸다.
                if (result)
                    break;
            }
        }

        /// <summary>
        /// Returns false while a town cutscene is playing or the town tutorial is running. The
        /// TownCutscene lookup may come back null, and then only the tutorial check applies.
        /// </summary>
        private bool IsBackKeyEnable()
        {
            // 컷신이 플레이되고 있을 때는 BackKey를 무시한다.
            var townCutscene = GameSystem.FindModule<TownCutscene>();
            if (townCutscene != null && townCutscene.IsOnPlaying())
                return false;

            if (TownTutorial.IsRunning())
                return false;

            return true;
        }

        #region Process: BGM Player

        public class CloseBGMPlayerCall : MessageBase { }

        /// <summary>
        /// Dispatches CloseBGMPlayerCall and consumes the press only when the BGM player canvas
        /// itself is active.
        /// </summary>
        private bool ProcessBGMPlayer()
        {
            if (bgmPlayerCanvasTr.GetActiveSelf())
            {
                new CloseBGMPlayerCall().Dispatch();
                return true;
            }

            return false;
        }

        #endregion

        #region Process: Dialog

        public class CloseDialogCall : MessageBase
        {
            public Dialog Dialog;
        }

        /// <summary>
        /// Passes the current dialog inside the message so the receiver knows which one to close;
        /// returns false when no dialog is open.
        /// </summary>
        private bool ProcessDialog()
        {
            if (DialogModule.CurrentDialog != null)
            {
                new CloseDialogCall() { Dialog = DialogModule.CurrentDialog }.Dispatch();
                return true;
            }

            return false;
        }

        #endregion

        #region Process: CostumDialog

        public class CloseCostumDialogCall : MessageBase {}

        /// <summary>
        /// Follows the same pattern for the costume dialog canvas: if it is active, dispatch a
        /// close message and consume the press.
        /// </summary>
        private bool ProcessCostumDialog()
        {
            if (costumeDialogCanvasTr.GetActiveSelf())
            {
                new CloseCostumDialogCall().Dispatch();
                return true;
            }

            return false;
        }

        #endregion

        #region Process: Wardrobe

        public class ExitScreenshotModeCall : MessageBase { }

        public class CloseWardrobeCall : MessageBase {}

        /// <summary>
        /// While the runway canvas is active, the press is always consumed. In screenshot mode it
        /// exits only when the default or cutscene exit button is showing; otherwise it does
        /// nothing but still returns true. As a result, the wardrobe is never closed from inside
        /// screenshot mode.
        /// </summary>
        private bool ProcessWardrobe()
        {
            if (runwayCanvasTr.GetActiveSelf())
            {
                if (screenshotModeTr.GetActiveSelf())
                {
                    // 스크린샷 모드가 Default 혹은 Cutscene타입이면 닫는다.
                    if (screenshotDefaultExitButtonTr.GetActiveSelf() ||
                        screenshotCutsceneExitButtonTr.GetActiveSelf())
                    {
                        new ExitScreenshotModeCall().Dispatch();
                    }

                    return true;
                }

                new CloseWardrobeCall().Dispatch();
                return true;
            }

            return false;
        }

        #endregion

        #region Process: Town

        public class HideWorldMapCall : MessageBase { }

        /// <summary>
        /// If the child is missing or inactive, the press falls through to the next entry, which in
        /// Town is the quit prompt.
        /// </summary>
        private bool ProcessWorldMap()
        {
            var worldMap = rootTr.FindChildByName<Transform>("WorldMap");
            if (worldMap != null && worldMap.GetActiveSelf())
            {
                new HideWorldMapCall().Dispatch();
                return true;
            }

            return false;
        }
        
        // 종료.
        private IEnumerator<ChoreReturn<bool>> ProcessQuitGame()
        {
            // Shows a yes/no quit dialog and waits for the first of confirm, cancel or another
            // Escape press. An Escape closes the current dialog through CloseDialogCall and a
            // confirm calls Application.Quit. Every path yields true, so the handler's loop stops
            // here.
            var quitDialog =
                BasicDialog.Show(string.Empty, I18N.GetText("desc_gameEndDesc"), I18N.GetText("btn_yes"), I18N.GetText("btn_no"), DialogOptions.AutoClose);
            var quitCall = WaitFor.Message<Dialog.Confirmed>(quitDialog);
            var cancelCall = WaitFor.Message<Dialog.Canceled>(quitDialog);
            // A second Escape pressed while the prompt is up is caught here and answered below by
            // closing the current dialog.
            var backKeyCall = WaitFor.Message<InputModule.KeyDowned>(KeyCode.Escape);
            yield return WaitFor.Any(quitCall, cancelCall, backKeyCall);

            if (backKeyCall.IsTriggered)
                new CloseDialogCall() { Dialog = DialogModule.CurrentDialog }.Dispatch();

            // Quits only on confirmation; cancel and Escape both fall through to yielding true.
            if (quitDialog.IsConfirmed)
                Application.Quit();

            yield return true;
        }

        #endregion

        #region Process: Stage

        /// <summary>
        /// Always dispatches StageInputModule.Canceled and returns true, so in Stage any back press
        /// with no open dialog reaches stage input as a cancel.
        /// </summary>
        private bool ProcessStageItem()
        {
            new StageInputModule.Canceled().Dispatch();
            return true;
        }

        #endregion
    }
}
