/*
 * Pauses the stage while its menu is open. The menu button sets Stage.IsPaused and shows the menu,
 * and both menu buttons hide it and unpause through Resume. Give up unpauses first and then
 * dispatches GiveUpStage, so listeners see a running stage.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// The stage's pause menu: its button pauses the stage and opens the menu, which goes on with
    /// the stage or gives it up (GiveUpStage).
    /// </summary>
    public class StageMenuCanvasController : Module
    {
        public class GiveUpStage : MessageBase { }

        [SceneObject("UIRoot/StageCanvas/Menu")]
        private RectTransform menuTr;

        public override void OnRegistered()
        {
            menuTr.SetActive(false);
        }

        public override void OnUnregistering()
        {
            menuTr.SetActive(false);
        }

        [Handler("StageCanvas/MenuButton")]
        private void Handler_Menu(InputAssistant.Clicked msg)
        {
            var stage = EntitySystem.Get<Stage>();
            // Nothing happens without a stage or while the menu is already open, so a second click
            // neither pauses again nor plays the sound.
            if (stage == null || menuTr.GetActiveSelf())
                return;
            SoundModule.PlaySound("ButtonClick");
            stage.IsPaused = true;
            menuTr.SetActive(true);
        }

        [Handler("StageCanvas/Menu/ContinueButton")]
        private void Handler_Continue(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Resume();
        }

        [Handler("StageCanvas/Menu/GiveUpButton")]
        private void Handler_GiveUp(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Resume();
            new GiveUpStage().Dispatch();
        }

        private void Resume()
        {
            menuTr.SetActive(false);
            // The stage may already be gone by this point; the menu is hidden either way.
            var stage = EntitySystem.Get<Stage>();
            if (stage != null)
                stage.IsPaused = false;
        }
    }
}
