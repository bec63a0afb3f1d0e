/*
 * A dialog that shows one of three booster panels and confirms with Ok when its button is pressed.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Tells that a pre-stage booster (index 0..2) is now unlocked.
    /// </summary>
    public class NewBoosterDialog : Dialog
    {
        private int index;

        public override string PrefabName { get { return "UI/NewBoosterDialog"; } }

        protected override bool OnSetup(RectTransform parentTr)
        {
            if (!base.OnSetup(parentTr))
                return false;
            // Only the child Booster{index} stays active, so an index outside 0..2 leaves all
            // three hidden.
            for (int i = 0; i < 3; i++)
                Tr.FindChildByPath<RectTransform>("Content/Booster" + i).SetActive(i == index);
            return true;
        }

        [Handler("./OkButton")]
        private void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Ok);
        }

        public static NewBoosterDialog Show(int index, DialogOptions options = DialogOptions.AutoClose)
        {
            // index is set in the initializer, before the dialog is shown, because OnSetup reads
            // it.
            var dialog = new NewBoosterDialog { index = index, Options = options };
            DialogModule.Show(dialog);
            return dialog;
        }
    }
}
