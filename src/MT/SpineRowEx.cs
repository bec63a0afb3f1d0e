/*
 * Extension that hands a SpineRow to the character's ApplyRow.
 */
using MT.Model;

namespace MT
{
    public static class SpineRowEx
    {
        public static void ApplyRow(this CompositeSpineCharacter character, SpineRow row)
        {
            character.ApplyRow(row);
        }
    }
}
