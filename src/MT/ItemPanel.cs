/*
 * Controls the scene's item panel holding the eraser, scissors and hammer buttons. Setup shows the
 * panel, binds each button to its scene transform and moves the panel back to x 0. Focusing
 * messages show and fade a frame mask. When the remaining-turn step finishes, the panel slides off
 * to the right.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class ItemPanel : ResettableEntity
    {
        [SceneObject("UIRoot/StageCanvas/ItemPanel")] private RectTransform panelTr = null;
        [SceneObject("UIRoot/StageCanvas/ItemPanel/FrameMask")] private Image frameMask = null;
        [SceneObject("UIRoot/StageCanvas/ItemPanel/EraserButton")] private RectTransform eraserButtonTr = null;
        [SceneObject("UIRoot/StageCanvas/ItemPanel/ScissorsButton")] private RectTransform scissorsButtonTr = null;
        [SceneObject("UIRoot/StageCanvas/ItemPanel/HammerButton")] private RectTransform hammerButtonTr = null;

        /// <summary>
        /// Created once and reused: each Setup and Cleanup rebinds them to the same scene
        /// transforms.
        /// </summary>
        private EraserButton eraserButton = new EraserButton();
        private ScissorsButton scissorsButton = new ScissorsButton();
        private HammerButton hammerButton = new HammerButton();

        protected override bool OnSetup()
        {
            panelTr.SetActive(true);
            eraserButton.Setup(eraserButtonTr);
            scissorsButton.Setup(scissorsButtonTr);
            hammerButton.Setup(hammerButtonTr);
            // Undoes the off-screen slide from the previous stage's finish.
            panelTr.anchoredPosition = panelTr.anchoredPosition.OverrideX(0);
            return true;
        }

        protected override void OnCleanup()
        {
            eraserButton.Cleanup();
            scissorsButton.Cleanup();
            hammerButton.Cleanup();
            frameMask.SetActive(false);
            panelTr.SetActive(false);
        }

        [Handler]
        private void Handler(Focusing.FocusingBegin msg)
        {
            // The mask is shown only when the focusing message asks for the clear-info panel to be
            // hidden.
            frameMask.SetActive(msg.IsHideClearInfoPanel);
        }

        [Handler]
        private void Handler(Focusing.FocusingUpdate msg)
        {
            // Fades only a visible mask, so a hidden one is not touched by every focusing update.
            if (frameMask.IsActive())
            {
                frameMask.color = frameMask.color.OverrideAlpha(msg.Alpha);
            }
        }

        [Handler]
        private void Handler(Focusing.FocusingEnd msg)
        {
            frameMask.SetActive(false);
        }

        [Handler]
        private IEnumerator Handler(StageFinishDirect.RemainTurnUseStepFinished msg)
        {
            RectTransform parentTr = (RectTransform)panelTr.parent;
            RectTransform rootTr = (RectTransform)parentTr.parent;

            float safeAreaRight = rootTr.rect.xMax - parentTr.rect.xMax;

            Vector2 fromPos = panelTr.anchoredPosition;
            // Moves the panel one width past the right edge, plus the safe-area gap. Example:
            // width 300 and gap 40 give x = 340. The 0.7 s QuintIn slide then snaps exactly to
            // that point.
            Vector2 toPos = panelTr.anchoredPosition.OverrideX(panelTr.rect.size.x + safeAreaRight);
            var tracker = TimeTracker.Create(0.7f, ClockType.UnityFrameTime);

            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.QuintIn(tracker.IntervalRate01);
                panelTr.anchoredPosition = Vector3.LerpUnclamped(fromPos, toPos, t);
                yield return WaitFor.Update();
            }

            panelTr.anchoredPosition = toPos;
        }
    }
}
