using System;
using Melvezo;

namespace MT.Model
{
    /// <summary>
    /// 캐릭터 배치.
    /// </summary>
    [Serializable]
    public class CharacterArrangementRow
    {
        /// <summary>
        /// 캐릭터 배치 ID.
        /// </summary>
        public string Id;

        /// <summary>
        /// Region ID.
        /// </summary>
        public string RegionId;

        /// <summary>
        /// Map 프리팹 이름.
        /// </summary>
        public string Map;

        /// <summary>
        /// Character ID.
        /// </summary>
        public string Character;

        /// <summary>
        /// 위치 X.
        /// </summary>
        public float PositionX;

        /// <summary>
        /// 위치 Y.
        /// </summary>
        public float PositionY;

        /// <summary>
        /// 타일 칸 중앙 사용 여부.
        /// </summary>
        public bool UseCellCenter;

        /// <summary>
        /// 캐릭터의 방향.
        /// </summary>
        public string Direction;
    }
}
