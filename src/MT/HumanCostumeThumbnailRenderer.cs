/*
 * Renders a costume item's thumbnail by putting skins on the Spine skeleton's slots, for the body
 * type given at construction. Jacket and pants take the skin named by their CharacterPartsTable
 * row. A cosmetic takes the character's base head skin plus the cosmetic's own hair and accessory
 * skins. Render returns false when the row or the cosmetic is missing, or when the item type is
 * none of these, and true once the slots are set.
 */
using MT.Common;
using MT.Model;

namespace MT
{
    /// <summary>
    /// Thumbnails of the human bodies: the part's skin on the jacket or pants slots, or a
    /// cosmetic's hair and accessory on the head.
    /// </summary>
    public class HumanCostumeThumbnailRenderer : CostumeThumbnailRenderer
    {
        private readonly BodyType bodyType;

        public HumanCostumeThumbnailRenderer(BodyType bodyType)
        {
            this.bodyType = bodyType;
        }

        public override BodyType BodyType => bodyType;

        protected override bool Render(CostumeItem item)
        {
            if (item.ItemType == CostumeItemType.Jacket || item.ItemType == CostumeItemType.Pants)
            {
                var parts = GameDB.CharacterPartsTable[item.CostumeId];
                if (parts == null) return false;
                // One comparison picks the JACKET or PANTS slot group, so both item types share
                // this path.
                SpineSkel.SetSlots(item.ItemType == CostumeItemType.Jacket ? CharacterParts.JACKET : CharacterParts.PANTS, SpineSkel.GetSkin(parts.SourceSkin));
            }
            else if (item.ItemType == CostumeItemType.Cosmetic)
            {
                var spineRow = SpineDB.GetRow(GameDB.CharacterTable[item.CharacterId].Spine);
                var cosmeticInfo = spineRow?.GetCosmeticInfo(item.CostumeId);
                if (cosmeticInfo == null) return false;
                SpineSkel.SetSlot(CharacterParts.HEAD, SpineSkel.GetSkin(spineRow.Info.GetSourceSkin(PartKind.Head)));
                SpineSkel.SetSlots("hair", SpineSkel.GetSkin(cosmeticInfo.GetSourceSkin(PartKind.Hair)));
                SpineSkel.SetSlots(CharacterParts.ACCESSORY, SpineSkel.GetSkin(cosmeticInfo.GetSourceSkin(PartKind.Accessory)));
            }
            else
            {
                return false;
            }
            return true;
        }
    }
}
