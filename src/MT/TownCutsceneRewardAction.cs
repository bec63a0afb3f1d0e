using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;

namespace MT
{
    /// <summary>
    /// Shows the costumes a quest's cutscene gives; they are unlocked by the story, not collected here.
    /// </summary>
    public class TownCutsceneRewardAction : TownCutsceneAction
    {
        public RewardInfo RewardInfo;

        public override ActionType Type => ActionType.Reward;

        public string GetCharacterId()
        {
            if (RewardInfo is ClothRewardInfo cloth) return cloth.CharacterId;
            if (RewardInfo is CosmeticRewardInfo cosmetic) return cosmetic.CharacterId;
            return null;
        }

        public List<CostumeItem> GetRewardItems()
        {
            if (RewardInfo is ClothRewardInfo cloth) return cloth.GetRewardItems();
            if (RewardInfo is CosmeticRewardInfo cosmetic) return cosmetic.GetRewardItems();
            return new List<CostumeItem>();
        }

        public override IEnumerator Play(TownCutscene cutscene)
        {
            var items = GetRewardItems();
            if (items.Count == 0) yield break;

            // In the first-run tutorial the dialog is the clothes step, its OK the confirm, and the
            // runway's cutscene mode (left by its exit button) the exit step.
            new TownTutorial.FinishCall { Kind = TownTutorial.Kind.SelectClothes }.Dispatch();
            yield return TownUtility.CostumeRewardDialogChore(items);
            new TownTutorial.FinishCall { Kind = TownTutorial.Kind.SelectClothesConfirm }.Dispatch();
            if (TownTutorial.GetCurrentKind() != TownTutorial.Kind.SelectClothesExit) yield break;

            new RunwayCanvasController.ShowCall { CharacterId = GetCharacterId(), Immediately = true }.Dispatch();
            yield return WaitFor.Reply(new RunwayCanvasController.ScreenshotModeReqeust { Type = RunwayCanvasController.ScreenshotModeType.Cutscene });
            new RunwayCanvasController.HideCall { Immediately = true }.Dispatch();
        }
    }
}
