using System;
using System.Collections.Generic;
using Melvezo;

namespace MT.Model
{
    /// <summary>
    /// 퀘스트 목록 맵.
    /// </summary>
    [Serializable]
    public class RegionRow
    {
        /// <summary>
        /// ID
        /// </summary>
        public string Id;

        /// <summary>
        /// 아이콘 이름
        /// </summary>
        public string IconName;

        /// <summary>
        /// Maps
        /// </summary>
        public List<string> Maps;

        /// <summary>
        /// 월드 맵에 보일지 여부
        /// </summary>
        public bool WorldMapVisible;

        /// <summary>
        /// 아이콘 오프셋 X
        /// </summary>
        public float IconOffsetX;

        /// <summary>
        /// 아이콘 오프셋 Y
        /// </summary>
        public float IconOffsetY;

        /// <summary>
        /// MinX
        /// </summary>
        public float TouchMinX;

        /// <summary>
        /// MinY
        /// </summary>
        public float TouchMinY;

        /// <summary>
        /// MaxX
        /// </summary>
        public float TouchMaxX;

        /// <summary>
        /// MaxY
        /// </summary>
        public float TouchMaxY;

        /// <summary>
        /// BGM 리소스 파일 이름.
        /// </summary>
        public string BgmName;

        /// <summary>
        /// StageBG 프리팹 이름.
        /// </summary>
        public string StageBgName;
    }
}
