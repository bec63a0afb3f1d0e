// Stand-in for spine-csharp's SkeletonJson: reads bones, slots, skins (3.7 and 3.8 layouts) and animation lengths from a Spine JSON export.
using System;
using System.Globalization;
using System.Text.Json;

namespace Spine
{
    public class SkeletonJson
    {
        public float Scale { get; set; } = 1f;

        public SkeletonData ReadSkeletonData(string json)
        {
            using (var document = JsonDocument.Parse(json))
            {
                var root = document.RootElement;
                var data = new SkeletonData();
                if (root.TryGetProperty("bones", out var bones))
                {
                    foreach (var b in bones.EnumerateArray())
                    {
                        // Here a parent name that matches no earlier bone gives a null parent,
                        // whereas spine-csharp throws "Parent bone not found".
                        var parent = b.TryGetProperty("parent", out var p) ? data.FindBone(p.GetString()) : null;
                        data.Bones.Add(new BoneData
                        {
                            Index = data.Bones.Count,
                            Name = b.GetProperty("name").GetString(),
                            Parent = parent,
                            X = Number(b, "x", 0) * Scale,
                            Y = Number(b, "y", 0) * Scale,
                            Rotation = Number(b, "rotation", 0),
                            ScaleX = Number(b, "scaleX", 1),
                            ScaleY = Number(b, "scaleY", 1),
                        });
                    }
                }
                if (root.TryGetProperty("slots", out var slots))
                {
                    foreach (var s in slots.EnumerateArray())
                    {
                        // Here a bone name that matches no bone leaves BoneData null, whereas
                        // spine-csharp throws.
                        var slot = new SlotData
                        {
                            Index = data.Slots.Count,
                            Name = s.GetProperty("name").GetString(),
                            BoneData = data.FindBone(s.GetProperty("bone").GetString()),
                            AttachmentName = s.TryGetProperty("attachment", out var a) ? a.GetString() : null,
                        };
                        if (s.TryGetProperty("color", out var c))
                        {
                            // Hex strings of any length are parsed here, whereas spine-csharp
                            // throws unless the colour has exactly eight digits.
                            uint rgba = uint.Parse(c.GetString(), NumberStyles.HexNumber);
                            slot.R = (rgba >> 24) / 255f;
                            slot.G = ((rgba >> 16) & 0xFF) / 255f;
                            slot.B = ((rgba >> 8) & 0xFF) / 255f;
                            slot.A = (rgba & 0xFF) / 255f;
                        }
                        data.Slots.Add(slot);
                    }
                }
                if (root.TryGetProperty("skins", out var skins))
                {
                    if (skins.ValueKind == JsonValueKind.Array)
                    {
                        foreach (var s in skins.EnumerateArray())
                            ReadSkin(data, s.GetProperty("name").GetString(), s.TryGetProperty("attachments", out var at) ? at : default);
                    }
                    else
                    {
                        foreach (var s in skins.EnumerateObject())
                            ReadSkin(data, s.Name, s.Value);
                    }
                }
                if (root.TryGetProperty("animations", out var animations))
                {
                    foreach (var a in animations.EnumerateObject())
                        data.Animations.Add(new Animation(a.Name, LastTime(a.Value)));
                }
                // Events and the ik, transform and path constraint sections are skipped here,
                // whereas spine-csharp reads them into the skeleton data.
                return data;
            }
        }

        private static void ReadSkin(SkeletonData data, string name, JsonElement attachments)
        {
            var skin = new Skin(name);
            if (attachments.ValueKind == JsonValueKind.Object)
            {
                foreach (var slotEntry in attachments.EnumerateObject())
                {
                    var slot = data.FindSlot(slotEntry.Name);
                    if (slot == null)
                        continue;
                    foreach (var entry in slotEntry.Value.EnumerateObject())
                    {
                        string attachmentName = entry.Value.TryGetProperty("name", out var n) ? n.GetString() : entry.Name;
                        // Every attachment becomes a RegionAttachment here, whatever its type.
                        // spine-csharp builds each attachment by its type through an attachment
                        // loader and reads its geometry.
                        var attachment = new RegionAttachment(attachmentName)
                        {
                            Path = entry.Value.TryGetProperty("path", out var p) ? p.GetString() : attachmentName,
                        };
                        skin.AddAttachment(slot.Index, entry.Name, attachment);
                    }
                }
            }
            data.Skins.Add(skin);
            if (name == "default")
                data.DefaultSkin = skin;
        }

        /// <summary>
        /// An animation lasts until its last key: the largest "time" anywhere in its timelines.
        /// </summary>
        private static float LastTime(JsonElement element)
        {
            float last = 0;
            if (element.ValueKind == JsonValueKind.Object)
            {
                foreach (var property in element.EnumerateObject())
                {
                    if (property.Name == "time" && property.Value.ValueKind == JsonValueKind.Number)
                        last = Math.Max(last, property.Value.GetSingle());
                    else
                        last = Math.Max(last, LastTime(property.Value));
                }
            }
            else if (element.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in element.EnumerateArray())
                    last = Math.Max(last, LastTime(item));
            }
            return last;
        }

        private static float Number(JsonElement element, string name, float defaultValue)
        {
            return element.TryGetProperty(name, out var value) ? value.GetSingle() : defaultValue;
        }
    }
}
