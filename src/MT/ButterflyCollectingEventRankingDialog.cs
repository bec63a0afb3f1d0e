/*
 * Built by Show with a ranking and a description. OnSetup writes the description and creates one
 * row item per ranking entry, marking the player's own row. OnCleanup cleans those rows up before
 * the base cleanup. Both buttons play a click and close the dialog: Close as a cancel and OK as a
 * confirm.
 */
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// The butterfly event popup: the player's progress and the leaderboard, one row per entry.
    /// </summary>
    public class ButterflyCollectingEventRankingDialog : Dialog
    {
        public override string PrefabName { get { return "UI/ButterflyCollectingEventRankingDialog"; } }

        /// <summary>
        /// Set in OnSetup before any row is built, so rows set up with this dialog can already read
        /// it.
        /// </summary>
        public RectTransform ListTr { get; private set; }

        ButterflyCollectingEventRanking ranking;
        string description;
        List<ButterflyCollectingEventRankingItem> items = new List<ButterflyCollectingEventRankingItem>();

        protected override bool OnSetup(RectTransform parentTr)
        {
            if (!base.OnSetup(parentTr))
                return false;

            ListTr = Tr.FindChildByPath<RectTransform>("List");
            Tr.FindChildByPath<Text>("Description").SetText(description);

            for (int i = 0; i < ranking.GetCount(); ++i)
            {
                var info = ranking.GetAt(i);
                // A row is the player's when its id equals PLAYER_ID; IsPlayer is set before Setup
                // so the row has it during its own setup.
                var item = new ButterflyCollectingEventRankingItem { IsPlayer = info.Id == ButterflyCollectingEventRanking.PLAYER_ID };
                item.Setup(this, info);
                items.Add(item);
            }
            return true;
        }

        protected override void OnCleanup()
        {
            foreach (var item in items)
                item.Cleanup();
            // Clearing the list keeps a second cleanup from cleaning the same rows twice.
            items.Clear();
            base.OnCleanup();
        }

        [Handler("./CloseButton")]
        void Handler_CloseButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Cancel(DialogCancelType.Close);
        }

        [Handler("./OkButton")]
        void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Ok);
        }

        public static ButterflyCollectingEventRankingDialog Show(ButterflyCollectingEventRanking ranking, string description, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new ButterflyCollectingEventRankingDialog { ranking = ranking, description = description, Options = options };
            DialogModule.Show(dialog);
            return dialog;
        }
    }
}
