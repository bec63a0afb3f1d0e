using UnityEngine;
using Melvezo;

namespace MT.Model {
    /// <summary>
    /// Power-up effects and fighter plane tuning.
    /// </summary>
    [DevVariableGroup]
    public static class PowerUpOptions {
        /// <summary>
        /// 원운동하는 나비 파편을 출력하지 않습니다.
        /// </summary>
        public static bool NoCircularButterfly;

        /// <summary>
        /// 직선 운동 나비를 출력하지 않습니다.
        /// </summary>
        public static bool OnlySCurvedButterfly;

        /// <summary>
        /// 전투기의 이동 속도(unit/sec)
        /// </summary>
        public static float PlaneSpeed = 12f;

        /// <summary>
        /// 전투기의 회전 속도(cycle/sec)
        /// </summary>
        public static float PlaneAngleSpeed = 3f;

        /// <summary>
        /// 전투기 등장 시간차
        /// </summary>
        public static float PlaneSpawnDelay = 0.4f;
    }
}
