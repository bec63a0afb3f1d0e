using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// The canvas the stage effects fly on; sprites that join it take its sorting order.
    /// </summary>
    public class StageEffectCanvasController : Module
    {
        [SceneObject("UIRoot/StageEffectCanvas")]
        private Canvas canvas;

        public int SortingOrder { get { return canvas.sortingOrder; } }

        public override void OnRegistered()
        {
            canvas.SetActive(true);
        }

        public override void OnUnregistering()
        {
            canvas.SetActive(false);
        }
    }
}
