/*
 * Shows the episode clear reward. Show stores the reward before DialogModule sets the dialog up.
 * OnSetup writes the coin count and one line per reward item. The OK button confirms the dialog.
 */
using System.Text;
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Tells that the episode is cleared and lists its reward: coins and items.
    /// </summary>
    public class EpisodeClearDialog : Dialog
    {
        public override string PrefabName { get { return "UI/EpisodeClearDialog"; } }

        ClearRewardDB.RewardData reward;

        protected override bool OnSetup(RectTransform parentTr)
        {
            if (!base.OnSetup(parentTr))
                return false;

            var items = new StringBuilder();
            // Each item becomes a line such as "Type x2"; a reward with no items leaves the text
            // empty.
            foreach (var item in reward.Item)
                items.AppendLine($"{item.Type} x{item.Count}");

            Tr.FindChildByPath<Text>("CoinText").SetText(reward.Coin.ToString());
            // TrimEnd removes the newline after the last line, so the label has no blank line at
            // the end.
            Tr.FindChildByPath<Text>("Items").SetText(items.ToString().TrimEnd());
            return true;
        }

        [Handler("./OkButton")]
        void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Ok);
        }

        public static EpisodeClearDialog Show(ClearRewardDB.RewardData reward, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new EpisodeClearDialog { reward = reward, Options = options };
            DialogModule.Show(dialog);
            return dialog;
        }
    }
}
