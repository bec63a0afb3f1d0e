// Stand-in for spine-csharp's Skeleton (the bones, slots, skin and colour of one instance).
namespace Spine
{
    public class Skeleton
    {
        public SkeletonData Data { get; }
        public ExposedList<Bone> Bones { get; } = new ExposedList<Bone>();
        public ExposedList<Slot> Slots { get; } = new ExposedList<Slot>();
        public Skin Skin { get; set; }
        public float R { get; set; } = 1f;
        public float G { get; set; } = 1f;
        public float B { get; set; } = 1f;
        public float A { get; set; } = 1f;

        public Skeleton(SkeletonData data)
        {
            Data = data;
            foreach (var boneData in data.Bones)
                Bones.Add(new Bone(boneData));
            foreach (var slotData in data.Slots)
                Slots.Add(new Slot(slotData, Bones.Items[slotData.BoneData.Index], this));
        }

        public Bone FindBone(string name)
        {
            foreach (var bone in Bones)
                if (bone.Data.Name == name)
                    return bone;
            return null;
        }

        public Slot FindSlot(string name)
        {
            foreach (var slot in Slots)
                if (slot.Data.Name == name)
                    return slot;
            return null;
        }

        /// <summary>
        /// Setting a skin where none was set attaches the new skin's setup attachments.
        /// </summary>
        public void SetSkin(string skinName)
        {
            SetSkin(Data.FindSkin(skinName) ?? throw new System.ArgumentException("Skin not found: " + skinName));
        }

        public void SetSkin(Skin newSkin)
        {
            // When a skin replaces another, no attachment is changed here. In that case
            // spine-csharp swaps in the new skin's attachments for those that came from the old
            // skin.
            if (Skin == null && newSkin != null)
            {
                foreach (var slot in Slots)
                {
                    if (slot.Data.AttachmentName != null)
                    {
                        var attachment = newSkin.GetAttachment(slot.Data.Index, slot.Data.AttachmentName);
                        if (attachment != null)
                            slot.Attachment = attachment;
                    }
                }
            }
            Skin = newSkin;
        }

        /// <summary>
        /// The skin's attachment of that name, else the default skin's.
        /// </summary>
        public Attachment GetAttachment(int slotIndex, string attachmentName)
        {
            // Unlike spine-csharp, which throws on a null attachment name, this lookup proceeds
            // with one.
            return Skin?.GetAttachment(slotIndex, attachmentName) ?? Data.DefaultSkin?.GetAttachment(slotIndex, attachmentName);
        }

        public void SetToSetupPose()
        {
            SetBonesToSetupPose();
            SetSlotsToSetupPose();
        }

        public void SetBonesToSetupPose()
        {
            foreach (var bone in Bones)
                bone.SetToSetupPose();
        }

        public void SetSlotsToSetupPose()
        {
            foreach (var slot in Slots)
                slot.SetToSetupPose();
        }
    }
}
