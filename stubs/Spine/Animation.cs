// Stand-in for spine-csharp's Animation (a named animation and its length; its timelines are not kept).
namespace Spine
{
    public class Animation
    {
        public string Name { get; }
        public float Duration { get; set; }

        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }
    }
}
