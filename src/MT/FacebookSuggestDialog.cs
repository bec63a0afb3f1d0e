using Melvezo;
using NPA;

namespace MT
{
    /// <summary>
    /// Suggests linking the account to Facebook; OK starts the link through the publisher SDK.
    /// </summary>
    public class FacebookSuggestDialog : Dialog
    {
        [Injection]
        private ToyModule toyModule;

        public override string PrefabName { get { return "UI/FacebookSuggestDialog"; } }

        [Handler("./OkButton")]
        private void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Ok);
            toyModule.ConnectToSns(NPSnsType.Facebook);
        }

        [Handler("./CloseButton")]
        private void Handler_CloseButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Cancel(DialogCancelType.Close);
        }

        public static FacebookSuggestDialog Show(DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new FacebookSuggestDialog { Options = options };
            DialogModule.Show(dialog);
            return dialog;
        }
    }
}
