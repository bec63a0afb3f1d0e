/*
 * Renders a Cat01 costume thumbnail by loading the item's skins into Spine slots. A jacket fills
 * the head, spine and jacket slots from its parts-table skin. A cosmetic takes head and spine from
 * the character's head skin, and cap and accessory from its cosmetic info. Any other item type, or
 * a cosmetic with no info, logs an error and returns false. Otherwise the slots are reset to setup
 * pose and the method returns true.
 */
using Spine.Unity;
using Spine;
using MT.Model;
using MT.Common;
using UnityEngine;

namespace MT
{
    public class Cat01CostumeThumbnailRenderer : CostumeThumbnailRenderer
    {
        public override BodyType BodyType => BodyType.Cat01;

        protected override bool Render(CostumeItem item)
        {
            CostumeItemType itemType = item.ItemType;

            if (itemType == CostumeItemType.Jacket)
            {
                var parts = GameDB.CharacterPartsTable.IdMap[item.CostumeId];
                Skin skin = SpineSkel.GetSkin(parts.SourceSkin);
                SpineSkel.SetSlot("head", skin);
                SpineSkel.SetSlot("spine", skin);
                SpineSkel.SetSlots("jacket", skin);
                SpineSkel.SetSlotsToSetupPose();
            }
            else if (itemType == CostumeItemType.Cosmetic)
            {
                SpineRow spineInfo = SpineDB.GetRow(GameDB.CharacterTable[item.CharacterId].Spine);
                CosmeticInfo cosmeticInfo = spineInfo.GetCosmeticInfo(item.CostumeId);

                if (null == cosmeticInfo)
                {
                    Debug.LogError("CosmeticInfo 찾을 수 없음 " + item.GetUniqueKey());
                    return false;
                }

                Skin skin = SpineSkel.GetSkin(spineInfo.Info.GetSourceSkin(PartKind.Head));
                SpineSkel.SetSlot("head", skin);
                SpineSkel.SetSlot("spine", skin);
                // The cap slot is filled from the cosmetic's Hair source skin.
                SpineSkel.SetSlot("cap", SpineSkel.GetSkin(cosmeticInfo.GetSourceSkin(PartKind.Hair)));
                SpineSkel.SetSlots("accessory", SpineSkel.GetSkin(cosmeticInfo.GetSourceSkin(PartKind.Accessory)));
                SpineSkel.SetSlotsToSetupPose();
            }
            else
            {
                Debug.LogError("렌더링 지원하지 않는 CostumeType " + itemType);
                return false;
            }
            return true;
        }
    }
}
