// Stand-in for spine-csharp's BoneData (a bone's setup pose).
namespace Spine
{
    /// <summary>
    /// No constructor here rejects a null name, unlike spine-csharp.
    /// </summary>
    public class BoneData
    {
        public int Index { get; internal set; }
        public string Name { get; internal set; }
        public BoneData Parent { get; internal set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Rotation { get; set; }
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;
    }
}
