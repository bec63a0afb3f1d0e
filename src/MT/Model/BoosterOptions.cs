using UnityEngine;
using Melvezo;

namespace MT.Model {
    /// <summary>
    /// Booster prices, in whatever currency the shop uses.
    /// </summary>
    [DevVariableGroup]
    public static class BoosterOptions {
        /// <summary>
        /// The price of each numbered booster.
        /// </summary>
        public static int Booster1Price = 1300;
        public static int Booster2Price = 900;
        public static int Booster3Price = 1900;
        public static int EraserPrice = 1900;
        public static int ScissorPrice = 3800;
        public static int HammerPrice = 3800;

        /// <summary>
        /// 각 스테이지의 시작 라운드가 이 값으로 나누어 떨어질 때 큐브 부스터가 생성됩니다.
        /// </summary>
        public static int CubeBoosterSpawnInterval = 7;

        /// <summary>
        /// 지우개 활성화 레벨
        /// </summary>
        public static int EraserUnlockLevel = 7;

        /// <summary>
        /// 플레이어 레벨이 이 값 이상일 때 가위 부스터가 지급됩니다.
        /// </summary>
        public static int ScissorsUnlockLevel = 17;

        /// <summary>
        /// 플레이어 레벨이 이 값 이상일 때 망치 부스터가 지급됩니다.
        /// </summary>
        public static int HammerUnlockLevel = 21;
    }
}
