using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// The title screen: a touch on it starts the town once.
    /// </summary>
    public class TitleCanvasController : Module
    {
        [Prefab("UI/TitleCanvas", "UIRoot", "TitleCanvas")]
        private RectTransform canvasTr;

        private bool started;

        [Handler("TitleCanvas/Touch")]
        private void Handler(InputAssistant.Clicked msg)
        {
            if (started)
                return;
            started = true;
            SoundModule.PlaySound("ButtonClick");
            new AppStateModule.StartTownCall().Dispatch();
        }
    }
}
