/*
 * A prefab name is given only when the dialog is shown. Both public Show overloads create a plain
 * PrefabDialog and pass it to the generic Show<T>. Show<T> stores the name that PrefabName
 * returns, sets the options and auto-close time, and hands the dialog to DialogModule. A subclass
 * can pass its own instance to Show<T> and get the same setup and button handling.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// A dialog from any prefab: its OkButton confirms (Ok), its OtherButton confirms (Other) and
    /// its CloseButton cancels; the caller fills in the rest through Tr.
    /// </summary>
    public class PrefabDialog : Dialog
    {
        /// <summary>
        /// Filled only in Show&lt;T&gt;, before the dialog goes to DialogModule.Show.
        /// </summary>
        private string prefabName;

        public override string PrefabName { get { return prefabName; } }

        [Handler("./" + CommonButton.Names.OkButton)]
        private void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./OtherButton")]
        private void Handler_OtherButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Other);
        }

        [Handler("./" + CommonButton.Names.CloseButton)]
        private void Handler_CloseButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Cancel(DialogCancelType.Close);
        }

        public static PrefabDialog Show(string prefab, DialogOptions options = DialogOptions.AutoClose)
        {
            return Show(new PrefabDialog(), prefab, null, options);
        }

        /// <summary>
        /// openSound plays instead of the usual popup sound.
        /// </summary>
        public static PrefabDialog Show(string prefab, string openSound, DialogOptions options = DialogOptions.AutoClose)
        {
            return Show(new PrefabDialog(), prefab, openSound, options);
        }

        /// <summary>
        /// The public overloads never pass autoClose, so it stays 0f unless a subclass calls this
        /// directly.
        /// </summary>
        protected static T Show<T>(T dialog, string prefab, string openSound, DialogOptions options, float autoClose = 0f) where T : PrefabDialog
        {
            dialog.prefabName = prefab;
            dialog.Options = options;
            dialog.AutoClose = autoClose;
            // A null openSound leaves the dialog's PopupOpenSound as it was.
            if (openSound != null)
                dialog.PopupOpenSound = openSound;
            DialogModule.Show(dialog);
            return dialog;
        }
    }
}
