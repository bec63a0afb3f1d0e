using UnityEngine;
using Melvezo;

namespace MT.Model {
    /// <summary>
    /// Ice cream generator cooldowns in seconds.
    /// </summary>
    [DevVariableGroup]
    public static class GeneratorOptions {
        /// <summary>
        /// 아이스크림 생성 글로벌 쿨타임
        /// </summary>
        public static float IcecreamGlobalSpawnCoolTime = 6;

        /// <summary>
        /// 아이스크림 생성 개별 쿨타임
        /// </summary>
        public static float IcecreamLocalSpawnCoolTime = 10;

        /// <summary>
        /// 아이스크림 배출 글로벌 쿨타임
        /// </summary>
        public static float IcecreamGlobalVentCoolTime = 3;
    }
}
