/*
 * Shows the current story day number and hands DialogModule a fixed AutoClose value, so the dialog
 * needs no button to go away.
 */
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Announces the episode (story day) that begins; closes by itself.
    /// </summary>
    public class EpisodeStartDialog : Dialog
    {
        const float DIALOG_SURVIVAL_DURATION = 3f;

        public override string PrefabName { get { return "UI/EpisodeStartDialog"; } }

        protected override bool OnSetup(RectTransform parentTr)
        {
            if (!base.OnSetup(parentTr))
                return false;

            // The number is read at setup time, so it shows the day that is current when the
            // dialog opens.
            Tr.FindChildByPath<Text>("EpisodeText").SetText(StoryStorage.CurrentDayNumber.ToString());
            return true;
        }

        public static EpisodeStartDialog Show(DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new EpisodeStartDialog { Options = options, AutoClose = DIALOG_SURVIVAL_DURATION };
            DialogModule.Show(dialog);
            return dialog;
        }
    }
}
