// Stand-in for spine-csharp's Attachment.
namespace Spine
{
    public abstract class Attachment
    {
        public string Name { get; }

        /// <summary>
        /// Unlike spine-csharp, which throws on a null name, this constructor accepts one.
        /// </summary>
        protected Attachment(string name)
        {
            Name = name;
        }
    }
}
