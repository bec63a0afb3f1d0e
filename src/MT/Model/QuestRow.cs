using System;
using System.Collections.Generic;
using Melvezo;
using DG.Tweening.Plugins.Options;

namespace MT.Model
{
    /// <summary>
    /// 퀘스트
    /// </summary>
    [Serializable]
    public class QuestRow
    {
        /// <summary>
        /// Id
        /// </summary>
        public string Id;

        /// <summary>
        /// 퀘스트 그룹 ID.
        /// </summary>
        public string QuestGroupId;

        /// <summary>
        /// 챕터
        /// </summary>
        public int ChapterNum;

        /// <summary>
        /// 에피소드 넘버.
        /// </summary>
        public int EpisodeNum;

        /// <summary>
        /// 입장비
        /// </summary>
        public int Cost;

        /// <summary>
        /// 아이콘
        /// </summary>
        public string Icon;

        /// <summary>
        /// 타이틀
        /// </summary>
        public string Desc;

        /// <summary>
        /// 에피소드 첫번째 퀘스트인지 표시
        /// </summary>
        public bool IsEpisodeFirst;

        /// <summary>
        /// 해금 조건
        /// </summary>
        public List<string> UnlockCondition;

        /// <summary>
        /// 해금 시 컷신
        /// </summary>
        public List<string> UnlockCutscene;

        /// <summary>
        /// 클리어 시 컷신
        /// </summary>
        public List<string> ClearCutscene;

        /// <summary>
        /// Desc (English).
        /// </summary>
        public string Desc_English;

        /// <summary>
        /// Desc: 영어.
        /// </summary>
        public string Desc_EN;

        /// <summary>
        /// Desc: 중국어 간체.
        /// </summary>
        public string Desc_ZH_CN;

        /// <summary>
        /// Desc: 중국어 번체.
        /// </summary>
        public string Desc_ZH_TW;

        /// <summary>
        /// Desc: 독일어.
        /// </summary>
        public string Desc_DE;

        /// <summary>
        /// Desc: 프랑스어.
        /// </summary>
        public string Desc_FR;

        /// <summary>
        /// Desc: 스페인어.
        /// </summary>
        public string Desc_ES;

        /// <summary>
        /// 최종 퀘스트 여부
        /// </summary>
        public bool IsFinal;

        /// <summary>
        /// 채보 빌드 경로.
        /// </summary>
        public string Client;
    }
}
