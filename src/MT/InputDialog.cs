/*
 * Builds a text dialog with an input field, an OK button and an optional cancel button, shown
 * through DialogModule by the static Show methods. The typed value lives in the field while the
 * dialog is set up, and in the input string otherwise. OnSetup copies the string into the field
 * and OnCleanup copies the field back, so Input can be set before showing and read after closing.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Asks for a line of text (the dev commands' values): Input holds what is typed in its field.
    /// </summary>
    public class InputDialog : TextDialogBase
    {
        private string input = string.Empty;
        private string confirmText;
        private string cancelText;
        private InputField inputField;

        public override string PrefabName { get { return "UI/InputDialog"; } }

        public string Input
        {
            // Reads the live field when it exists, else the stored copy.
            get { return inputField != null ? inputField.text : input; }
            set
            {
                // Null becomes empty, so the stored copy is never null.
                input = value ?? string.Empty;
                if (inputField != null)
                    inputField.text = input;
            }
        }

        protected override bool OnSetup(RectTransform parentTr)
        {
            if (!base.OnSetup(parentTr))
                return false;
            inputField = Tr.FindChildByPath<InputField>("InputField");
            inputField.text = input;
            Tr.FindChildByPath<Text>("OkButton/Text").SetText(confirmText);
            var cancelButton = Tr.FindChildByPath<RectTransform>("CancelButton");
            // The cancel button shows only when cancelText is non-empty; its text is still set,
            // with empty standing in for null.
            cancelButton.SetActive(!string.IsNullOrEmpty(cancelText));
            cancelButton.FindChildByPath<Text>("Text").SetText(cancelText ?? string.Empty);
            return true;
        }

        protected override void OnCleanup()
        {
            // What was typed stays the answer once the field is let go.
            if (inputField != null)
                input = inputField.text;
            inputField = null;
            base.OnCleanup();
        }

        [Handler("./OkButton")]
        private void Handler_OkButton(InputAssistant.Clicked msg)
        {
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./CancelButton")]
        private void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            Cancel(DialogCancelType.Cancel);
        }

        public static InputDialog Show(string title, string desc, string onConfirm, DialogOptions options)
        {
            // Shows with no cancel button, for callers that only need to pass options.
            return Show(title, desc, onConfirm, null, options);
        }

        public static InputDialog Show(string title, string desc, string onConfirm, string onCancel = null, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new InputDialog { Title = title, Content = desc, confirmText = onConfirm, cancelText = onCancel, Options = options };
            DialogModule.Show(dialog);
            return dialog;
        }
    }
}
