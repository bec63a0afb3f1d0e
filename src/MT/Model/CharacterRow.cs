using System;
using Melvezo;

namespace MT.Model
{
    /// <summary>
    /// 캐릭터.
    /// </summary>
    [Serializable]
    public class CharacterRow
    {
        /// <summary>
        /// 캐릭터 ID.
        /// </summary>
        public string Id;

        /// <summary>
        /// 사용할 스파인.
        /// </summary>
        public string Spine;

        /// <summary>
        /// 특기.
        /// </summary>
        public CharacterSpecialty Specialty;

        /// <summary>
        /// 캐릭터 이름.
        /// </summary>
        public string Name;

        /// <summary>
        /// Name: 영어.
        /// </summary>
        public string Name_EN;

        /// <summary>
        /// Name: 중국어 간체.
        /// </summary>
        public string Name_ZH_CN;

        /// <summary>
        /// Name: 중국어 번체.
        /// </summary>
        public string Name_ZH_TW;

        /// <summary>
        /// Name: 독일어.
        /// </summary>
        public string Name_DE;

        /// <summary>
        /// Name: 프랑스어.
        /// </summary>
        public string Name_FR;

        /// <summary>
        /// Name: 스페인어.
        /// </summary>
        public string Name_ES;
    }
}
