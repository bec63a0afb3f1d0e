using System.Collections.Generic;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// A character's Spine skeleton: slot colours and the slots a one-piece hides.
    /// </summary>
    public class SpineSkeleton
    {
        public Skeleton Skeleton { get; private set; }
        public HashSet<string> IgnoreSlots { get; } = new HashSet<string>();

        public SpineSkeleton(Skeleton skeleton)
        {
            Skeleton = skeleton;
        }

        public void SetColor(string slotName, Color color)
        {
            var slot = Skeleton?.FindSlot(slotName);
            if (slot != null) slot.SetColor(color);
        }

        /// <summary>
        /// Colours every slot of the category, "(category)" at the end of its name; with onlyPrefix
        /// only the slots starting with it, with exceptPrefix all but those.
        /// </summary>
        public void SetColors(string category, Color color, string onlyPrefix = null, string exceptPrefix = null)
        {
            if (Skeleton == null) return;
            var suffix = "(" + category + ")";
            foreach (var slot in Skeleton.Slots)
            {
                var name = slot.Data.Name;
                if (!name.EndsWith(suffix)) continue;
                if (onlyPrefix != null && !name.StartsWith(onlyPrefix)) continue;
                if (exceptPrefix != null && name.StartsWith(exceptPrefix)) continue;
                slot.SetColor(color);
            }
        }

        /// <summary>
        /// Takes the slots' attachments from the skins in order (a later skin wins); slots in
        /// IgnoreSlots are left empty.
        /// </summary>
        public void ApplySkins(IEnumerable<Skin> skins)
        {
            if (Skeleton == null) return;
            foreach (var slot in Skeleton.Slots)
            {
                slot.SetToSetupPose();
                if (IgnoreSlots.Contains(slot.Data.Name))
                {
                    slot.Attachment = null;
                    continue;
                }
                foreach (var skin in skins)
                {
                    var attachments = new List<Attachment>();
                    skin?.FindAttachmentsForSlot(slot.Data.Index, attachments);
                    if (attachments.Count > 0) slot.Attachment = attachments[0];
                }
            }
        }
    }
}
