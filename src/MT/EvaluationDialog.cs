/*
 * Asks for a store review in one of two layouts chosen by the caller. OnSetup shows exactly one of
 * the TypeA and TypeB contents. The OK button confirms the dialog and the close button cancels it,
 * so the caller tells the two apart by how the dialog ended.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Asks for a store review, in one of two wordings (A/B test); OK confirms, close cancels.
    /// </summary>
    public class EvaluationDialog : Dialog
    {
        private bool isTypeA;

        public override string PrefabName { get { return "UI/EvaluationDialog"; } }

        protected override bool OnSetup(RectTransform parentTr)
        {
            if (!base.OnSetup(parentTr))
                return false;
            // Both children are always set, so exactly one layout is visible whichever layout the
            // prefab shows by default.
            Tr.FindChildByPath<RectTransform>("Content/TypeA").SetActive(isTypeA);
            Tr.FindChildByPath<RectTransform>("Content/TypeB").SetActive(!isTypeA);
            return true;
        }

        [Handler("./OkButton")]
        private void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./CloseButton")]
        private void Handler_CloseButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Cancel(DialogCancelType.Close);
        }

        /// <summary>
        /// isTypeA is set in the initializer because OnSetup reads it once DialogModule shows the
        /// dialog.
        /// </summary>
        public static EvaluationDialog Show(bool isTypeA, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new EvaluationDialog { isTypeA = isTypeA, Options = options };
            DialogModule.Show(dialog);
            return dialog;
        }
    }
}
