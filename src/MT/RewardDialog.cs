/*
 * Fills the description, a multi-line item text and the OK label. The item text has one "Type
 * xCount" line per server item, then one unique key per costume item. Show stores the inputs,
 * defaults to AutoClose and hands the dialog to DialogModule. OK plays a click and confirms with
 * Ok.
 */
using System.Text;
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Lists an event reward under a description, with one OK button.
    /// </summary>
    public class RewardDialog : Dialog
    {
        public override string PrefabName { get { return "UI/RewardDialog"; } }

        EventRewardDB.Item reward;
        string description;
        string okText;

        protected override bool OnSetup(RectTransform parentTr)
        {
            if (!base.OnSetup(parentTr))
                return false;

            // For example, server items Gold 100 and Gem 5 plus one costume give three lines:
            // "Gold x100", "Gem x5", then the costume's key.
            var items = new StringBuilder();
            foreach (var item in reward.ServerItems)
                items.AppendLine($"{item.Type} x{item.Count}");
            foreach (var item in reward.CostumeItems)
                items.AppendLine(item.GetUniqueKey());

            Tr.FindChildByPath<Text>("Description").SetText(description);
            // TrimEnd drops the newline AppendLine leaves after the last line.
            Tr.FindChildByPath<Text>("Items").SetText(items.ToString().TrimEnd());
            Tr.FindChildByPath<Text>("OkButton/Text").SetText(okText);
            return true;
        }

        [Handler("./OkButton")]
        void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Ok);
        }

        public static RewardDialog Show(EventRewardDB.Item reward, string description, string okText, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new RewardDialog { reward = reward, description = description, okText = okText, Options = options };
            DialogModule.Show(dialog);
            return dialog;
        }
    }
}
