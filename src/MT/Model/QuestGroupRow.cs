using System;
using System.Collections.Generic;
using Melvezo;
using DG.Tweening.Plugins.Options;

namespace MT.Model
{
    /// <summary>
    /// 스테이지 묶음 데이터
    /// </summary>
    [Serializable]
    public class QuestGroupRow
    {
        /// <summary>
        /// Id
        /// </summary>
        public string Id;

        /// <summary>
        /// 챕터 숫자
        /// </summary>
        public int ChapterNum;

        /// <summary>
        /// 에피소드 숫자
        /// </summary>
        public int EpisodeNum;

        /// <summary>
        /// 진입 시작 시간
        /// </summary>
        public DateTime EntryStartTime;

        /// <summary>
        /// 진입 종료 시간
        /// </summary>
        public DateTime EntryEndTime;

        /// <summary>
        /// 실행할 국가
        /// </summary>
        public List<string> CountryCode;

        /// <summary>
        /// NPSN 끝자리
        /// </summary>
        public List<string> LastNpsnDigit;
    }
}
