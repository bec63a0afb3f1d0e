/*
 * Gives a preset item's name, or null when the item is null.
 */
namespace MT.Model
{
    public static class ColorPresetItemExtMethod
    {
        public static string GetNameIfNotNull(this ColorPresetItem item)
        {
            return item == null ? null : item.Name;
        }
    }
}
