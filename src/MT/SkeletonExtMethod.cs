/*
 * Spine Skeleton extension helpers. They swap attachments into one named slot or into every slot
 * whose name ends with "(category)", tint those slots, look up skins by name, and scale or offset
 * bones relative to their setup pose. Attachment swaps edit the skeleton's current Skin object in
 * place.
 */
using UnityEngine;
using Melvezo;
using Spine;
using Spine.Unity;
using System.Collections.Generic;

namespace MT
{
    public static class SkeletonExtMethod
    {
        /// <summary>
        /// A missing slot is logged as a warning and nothing changes.
        /// </summary>
        public static void SetSlot(this Skeleton skeleton, string slotName, Skin skin)
        {
            Slot slot = skeleton.FindSlot(slotName);
            if (slot == null)
            {
                Debug.LogWarning($"Slot not found. {slotName}");
                return;
            }
            SetAttachment(skeleton, slot, skin);
        }

        public static void SetColor(this Skeleton skeleton, string slotName, Color color)
        {
            Slot slot = skeleton.FindSlot(slotName);
            if (slot == null)
            {
                Debug.LogWarning($"Slot not found. {slotName}");
                return;
            }
            slot.SetColor(color);
        }

        public static void SetSlots(this Skeleton skeleton, string category, Skin skin)
        {
            // Matches by suffix: category "hair" matches a slot named "front(hair)" but not one
            // named "hair".
            string sif = $"({category})";
            ExposedList<Slot> slots = skeleton.Slots;
            for (int i = 0; i < slots.Count; i += 1)
            {
                Slot slot = slots.Items[i];
                if (!slot.Data.Name.EndsWith(sif))
                {
                    continue;
                }
                SetAttachment(skeleton, slot, skin);
            }
        }

        public static void SetColors(this Skeleton skeleton, string category, Color color)
        {
            string sif = $"({category})";
            ExposedList<Slot> slots = skeleton.Slots;
            for (int i = 0; i < slots.Count; i += 1)
            {
                Slot slot = slots.Items[i];
                if (!slot.Data.Name.EndsWith(sif))
                {
                    continue;
                }
                slot.SetColor(color);
            }
        }

        /// <summary>
        /// A null or empty name returns null without a log. An unknown name logs an error and also
        /// returns null, which SetSlot and SetSlots handle by only removing.
        /// </summary>
        public static Skin GetSkin(this Skeleton skeleton, string skinName)
        {
            if (skinName.IsNullOrEmpty())
            {
                return null;
            }
            var skin = skeleton.Data.FindSkin(skinName);
            if (skin == null)
            {
                Debug.LogErrorFormat("Skin not found. {0}", skinName);
            }
            return skin;
        }

        public static void SetScale(this Skeleton skeleton, string boneName, float scale)
        {
            SetScale(skeleton, boneName, scale, scale);
        }

        public static void SetScale(this Skeleton skeleton, string boneName, float scaleX, float scaleY)
        {
            var bone = skeleton.FindBone(boneName);
            if (bone == null)
            {
                Debug.LogWarning($"Bone not found. {boneName}");
                return;
            }
            // Multiplies the setup-pose scale, so 1 restores setup and repeated calls do not
            // compound.
            bone.ScaleX = bone.Data.ScaleX * scaleX;
            bone.ScaleY = bone.Data.ScaleY * scaleY;
        }

        public static void SetOffset(this Skeleton skeleton, string boneName, float offsetX, float offsetY)
        {
            var bone = skeleton.FindBone(boneName);
            if (bone == null)
            {
                Debug.LogWarning($"Bone not found. {boneName}");
                return;
            }
            // The offset is rotated by the bone's rotation about Z, so it is given in the bone's
            // own axes. At 90 degrees, (1,0) moves the bone by 1 along y. It is added to the setup
            // position, so calls do not accumulate.
            Vector3 localOffset = Quaternion.Euler(0, 0, bone.Rotation) * new Vector2(offsetX, offsetY);
            bone.X = bone.Data.X + localOffset.x;
            bone.Y = bone.Data.Y + localOffset.y;
        }

        /// <summary>
        /// Scratch list reused by SetAttachment and cleared before each use.
        /// </summary>
        private static List<Attachment> attachmentsTemp = new List<Attachment>();

        private static void SetAttachment(Skeleton skeleton, Slot slot, Skin skin)
        {
            // Removes the current skin's entry at this slot index under the slot's name, then
            // copies each of the given skin's attachments for that slot index under its own name.
            // With a null skin only the removal happens.
            skeleton.Skin.RemoveAttachment(slot.Data.Index, slot.Data.Name);
            if (skin != null)
            {
                attachmentsTemp.Clear();
                skin.FindAttachmentsForSlot(slot.Data.Index, attachmentsTemp);
                foreach (var attachment in attachmentsTemp)
                {
                    skeleton.Skin.AddAttachment(slot.Data.Index, attachment.Name, attachment);
                }
            }
        }
    }
}
