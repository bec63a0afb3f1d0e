using System.Collections;
using System.Collections.Generic;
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
            if (items.Count > 0) yield return TownUtility.CostumeRewardDialogChore(items);
        }
    }
}
