using Melvezo;
using MT.Model;
using NPA;

namespace MT
{
    /// <summary>
    /// Suggests linking the account to Facebook; OK starts the link through the publisher SDK.
    /// Each showing is counted with its time (the popup sequence allows 5, one a day).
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
            BasicStorage.FacebookSuggestCount++;
            BasicStorage.LastFacebookSuggestTime = TimeModule.Now();
            StorageModule.Save<BasicStorage>();
            return dialog;
        }
    }
}
