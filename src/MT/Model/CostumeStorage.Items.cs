/*
 * Reads a costume item as a JSON object of ItemType, CharacterId and CostumeId, in that order, and
 * builds the CostumeItem from them.
 */
using Melvezo;
using MT.Common;
using Newtonsoft.Json;

namespace MT.Model
{
    public partial class CostumeStorage
    {
        private void Deserialize(JsonReader r, out CostumeItem item)
        {
            r.StartObject();
            r.PropertyEnum("ItemType", out CostumeItemType itemType);
            r.Property("CharacterId", out string characterId);
            r.Property("CostumeId", out string costumeId);
            r.EndObject();
            item = new CostumeItem(itemType, characterId, costumeId);
        }
    }
}
