// Stand-in for spine-csharp's SkeletonData (bones, slots, skins and animations of a skeleton).
namespace Spine
{
    public class SkeletonData
    {
        public string Name { get; set; }
        public ExposedList<BoneData> Bones { get; } = new ExposedList<BoneData>();
        public ExposedList<SlotData> Slots { get; } = new ExposedList<SlotData>();
        public ExposedList<Skin> Skins { get; } = new ExposedList<Skin>();
        public Skin DefaultSkin { get; set; }
        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();

        /// <summary>
        /// In all four finds a null name is compared like any other, whereas spine-csharp throws on
        /// it.
        /// </summary>
        public BoneData FindBone(string name)
        {
            foreach (var bone in Bones)
                if (bone.Name == name)
                    return bone;
            return null;
        }

        public SlotData FindSlot(string name)
        {
            foreach (var slot in Slots)
                if (slot.Name == name)
                    return slot;
            return null;
        }

        public Skin FindSkin(string name)
        {
            foreach (var skin in Skins)
                if (skin.Name == name)
                    return skin;
            return null;
        }

        public Animation FindAnimation(string name)
        {
            foreach (var animation in Animations)
                if (animation.Name == name)
                    return animation;
            return null;
        }
    }
}
