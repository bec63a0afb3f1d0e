/*
 * Builds a text dialog whose OK label and optional cancel button come from fields filled by the
 * static Show overloads. Show creates the instance, hands it to DialogModule and returns it, and
 * OnSetup writes the labels into the prefab. Either button plays a click and closes the dialog,
 * with Ok as a confirm or Cancel as a cancel.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// A message with an OK button and, when a cancel text is given, a cancel button.
    /// </summary>
    public class BasicDialog : TextDialogBase
    {
        private string okText;
        private string cancelText;

        public override string PrefabName { get { return "UI/BasicDialog"; } }

        protected override bool OnSetup(RectTransform parentTr)
        {
            if (!base.OnSetup(parentTr))
                return false;
            Tr.FindChildByPath<Text>("OkButton/Text").SetText(okText);
            var cancelButton = Tr.FindChildByPath<RectTransform>("CancelButton");
            // A null or empty cancel text hides the cancel button, so the overloads that pass null
            // show only OK.
            cancelButton.SetActive(!string.IsNullOrEmpty(cancelText));
            cancelButton.FindChildByPath<Text>("Text").SetText(cancelText ?? string.Empty);
            return true;
        }

        [Handler("./OkButton")]
        private void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./CancelButton")]
        private void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Cancel(DialogCancelType.Cancel);
        }

        public static BasicDialog Show(string text, string okText, DialogOptions options = DialogOptions.AutoClose)
        {
            // The title is an empty string and the cancel text is null, so this dialog has no
            // title and no cancel button.
            return Show(string.Empty, text, okText, null, options);
        }

        public static BasicDialog Show(string title, string text, string okText, DialogOptions options = DialogOptions.AutoClose)
        {
            return Show(title, text, okText, null, options);
        }

        public static BasicDialog Show(string title, string text, string okText, string cancelText, DialogOptions options = DialogOptions.AutoClose)
        {
            // All fields are filled before DialogModule.Show, since OnSetup reads okText and
            // cancelText from them.
            var dialog = new BasicDialog { Title = title, Content = text, okText = okText, cancelText = cancelText, Options = options };
            DialogModule.Show(dialog);
            return dialog;
        }

        /// <summary>
        /// Shows the dialog at once and returns the wait until it closes (a caller that does not wait still shows it).
        /// </summary>
        public static IEnumerator Wait(string text, string okText, DialogOptions options = DialogOptions.AutoClose)
        {
            // This method is not an iterator itself, so Show runs at the call and not when the
            // returned enumerator is first moved.
            return Show(text, okText, options).WaitForClose();
        }

        public static IEnumerator Wait(string title, string text, string okText, DialogOptions options = DialogOptions.AutoClose)
        {
            return Show(title, text, okText, options).WaitForClose();
        }
    }
}
