using System;
using Melvezo;

namespace MT.Model
{
    /// <summary>
    /// 스테이지.
    /// </summary>
    [Serializable]
    public class StageRow
    {
        /// <summary>
        /// ID.
        /// </summary>
        public string Id;

        /// <summary>
        /// 스테이지 번호.
        /// </summary>
        public int StageNumber;

        /// <summary>
        /// 채보 파일.
        /// </summary>
        public string File;

        /// <summary>
        /// 그룹.
        /// </summary>
        public string Group;

        /// <summary>
        /// 튜토리얼 기믹.
        /// </summary>
        public string TutorialGimmick;

        /// <summary>
        /// 특수 스테이지 유형.
        /// </summary>
        public StageSpecialty Specialty;
    }
}
