// Stand-in for spine-csharp's RegionAttachment (an image attachment; nothing is drawn).
namespace Spine
{
    public class RegionAttachment : Attachment
    {
        public string Path { get; set; }

        public RegionAttachment(string name) : base(name)
        {
        }
    }
}
