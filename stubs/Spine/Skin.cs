// Stand-in for spine-csharp's Skin (attachments by slot index and name).
using System.Collections.Generic;

namespace Spine
{
    public class Skin
    {
        private readonly Dictionary<(int, string), Attachment> attachments = new Dictionary<(int, string), Attachment>();

        public string Name { get; }

        public Skin(string name)
        {
            Name = name;
        }

        /// <summary>
        /// A null attachment is stored here, whereas spine-csharp throws on it.
        /// </summary>
        public void AddAttachment(int slotIndex, string name, Attachment attachment)
        {
            attachments[(slotIndex, name)] = attachment;
        }

        public Attachment GetAttachment(int slotIndex, string name)
        {
            attachments.TryGetValue((slotIndex, name), out var attachment);
            return attachment;
        }

        public void RemoveAttachment(int slotIndex, string name)
        {
            attachments.Remove((slotIndex, name));
        }

        public void FindAttachmentsForSlot(int slotIndex, List<Attachment> attachments)
        {
            foreach (var entry in this.attachments)
                if (entry.Key.Item1 == slotIndex)
                    attachments.Add(entry.Value);
        }
    }
}
