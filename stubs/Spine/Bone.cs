// Stand-in for spine-csharp's Bone (a bone's local pose; no world transform is computed).
namespace Spine
{
    public class Bone
    {
        public BoneData Data { get; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Rotation { get; set; }
        public float ScaleX { get; set; }
        public float ScaleY { get; set; }

        public Bone(BoneData data)
        {
            Data = data;
            SetToSetupPose();
        }

        public void SetToSetupPose()
        {
            X = Data.X;
            Y = Data.Y;
            Rotation = Data.Rotation;
            ScaleX = Data.ScaleX;
            ScaleY = Data.ScaleY;
        }
    }
}
