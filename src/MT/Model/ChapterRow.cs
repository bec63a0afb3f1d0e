using System;
using Melvezo;

namespace MT.Model
{
    /// <summary>
    /// 챕터.
    /// </summary>
    [Serializable]
    public class ChapterRow
    {
        /// <summary>
        /// ID.
        /// </summary>
        public string Id;

        /// <summary>
        /// 챕터 번호.
        /// </summary>
        public int ChapterNum;

        /// <summary>
        /// 타이틀.
        /// </summary>
        public string Title;

        /// <summary>
        /// 챕터 엔딩 프리팹.
        /// </summary>
        public string EndingPrefab;

        /// <summary>
        /// 챕터 시작 맵 (Region ID).
        /// </summary>
        public string StartRegionId;
    }
}
