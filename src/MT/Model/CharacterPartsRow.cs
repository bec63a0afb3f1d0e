using System;
using System.Collections.Generic;
using Melvezo;

namespace MT.Model
{
    /// <summary>
    /// 캐릭터 아바타 부품.
    /// </summary>
    [Serializable]
    public class CharacterPartsRow
    {
        /// <summary>
        /// ID.
        /// </summary>
        public string Id;

        /// <summary>
        /// 스킨 이름.
        /// </summary>
        public string Name;

        /// <summary>
        /// 부품 종류.
        /// </summary>
        public PartKind PartKind;

        /// <summary>
        /// 스킨 원천.
        /// </summary>
        public string SourceSkin;

        /// <summary>
        /// Body Type.
        /// </summary>
        public BodyType BodyType;

        /// <summary>
        /// Ignore Anims.
        /// </summary>
        public List<string> IgnoreAnims;

        /// <summary>
        /// Specialty.
        /// </summary>
        public PartsSpecialty Specialty;

        /// <summary>
        /// 교체해야하는 Look 리스트.
        /// </summary>
        public List<string> Overrides;
    }
}
