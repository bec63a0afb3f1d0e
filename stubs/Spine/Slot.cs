// Stand-in for spine-csharp's Slot (colour and attachment of a slot of a skeleton).
namespace Spine
{
    public class Slot
    {
        public SlotData Data { get; }
        public Bone Bone { get; }
        public Skeleton Skeleton { get; }
        public float R { get; set; }
        public float G { get; set; }
        public float B { get; set; }
        public float A { get; set; }
        public Attachment Attachment { get; set; }

        /// <summary>
        /// A null bone is accepted here, whereas spine-csharp's constructor throws on it.
        /// </summary>
        public Slot(SlotData data, Bone bone, Skeleton skeleton)
        {
            Data = data;
            Bone = bone;
            Skeleton = skeleton;
            SetToSetupPose();
        }

        public void SetToSetupPose()
        {
            R = Data.R;
            G = Data.G;
            B = Data.B;
            A = Data.A;
            Attachment = Data.AttachmentName == null ? null : Skeleton.GetAttachment(Data.Index, Data.AttachmentName);
        }
    }
}
