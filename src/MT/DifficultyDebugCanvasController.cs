using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// With the debug menu on, shows the stage's difficulty level and tier each time the
    /// difficulty controller recomputes them, and hides them when the stage is left.
    /// </summary>
    public class DifficultyDebugCanvasController : Module
    {
        [Prefab("UI/DifficultyDebugCanvas", "UIRoot", "DifficultyDebugCanvas")]
        private RectTransform canvasTr;
        [Prefab("UI/DifficultyDebugCanvas", ChildPath = "Text")]
        private Text text;

        public override void OnRegistered()
        {
            canvasTr.SetActive(false);
        }

        [Handler]
        private void Handler(DifficultyController.Changed msg)
        {
            Show();
        }

        /// <summary>
        /// The first Changed comes from the controller's setup, before it can be found; the
        /// domain's Initialized follows once it can.
        /// </summary>
        [Handler]
        private void Handler(StageDomain.Initialized msg)
        {
            Show();
        }

        [Handler]
        private void Handler(StageDomain.CleaningUp msg)
        {
            canvasTr.SetActive(false);
        }

        private void Show()
        {
            var controller = EntitySystem.Get<DifficultyController>();
            if (controller == null || !GameSystem.CommandManager.IsEnabled)
                return;
            text.text = string.Format("{0} ({1}) {2}", controller.DifficultyName, controller.DifficultyLevel, DifficultyOptions.Tier);
            canvasTr.SetActive(true);
        }
    }
}
