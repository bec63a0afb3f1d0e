// Stand-in for spine-csharp's SlotData (a slot's setup state).
namespace Spine
{
    /// <summary>
    /// spine-csharp's constructor throws on a negative index or a null name or bone data; nothing
    /// here checks them.
    /// </summary>
    public class SlotData
    {
        public int Index { get; internal set; }
        public string Name { get; internal set; }
        public BoneData BoneData { get; internal set; }
        public string AttachmentName { get; set; }
        public float R { get; set; } = 1f;
        public float G { get; set; } = 1f;
        public float B { get; set; } = 1f;
        public float A { get; set; } = 1f;
    }
}
