using System.Collections.Generic;
using MT.Common;

namespace MT
{
    /// <summary>
    /// A character to show in a dialog: who, in which costumes, facing which way.
    /// </summary>
    public class UICharacterInfo
    {
        public string CharacterId;
        public List<CostumeItem> Costumes = new List<CostumeItem>();
        public UICharacterDirection Direction = UICharacterDirection.Left;

        /// <summary>
        /// A copy in the same costumes for the character cloneCharacterId.
        /// </summary>
        public UICharacterInfo MakeClone(string cloneCharacterId)
        {
            return new UICharacterInfo
            {
                CharacterId = cloneCharacterId,
                Costumes = new List<CostumeItem>(Costumes),
                Direction = Direction,
            };
        }
    }
}
