using UnityEngine;
using Melvezo;

namespace MT.Model {
    /// <summary>
    /// Auto-play and time settings for automated runs.
    /// </summary>
    [DevVariableGroup]
    public static class ScouterOptions {
        /// <summary>
        /// 자동 플레이 기능이 작동합니다.
        /// </summary>
        [DevVariableBind]
        public static bool EnableAutoPlay;

        /// <summary>
        /// 플레이어 인풋 로그를 남깁니다.
        /// </summary>
        public static bool AutoPlayLogging;

        /// <summary>
        /// 시간 가속에 사용합니다.
        /// </summary>
        public static float TimeMultifly = 100;

        /// <summary>
        /// 프레임 제한을 걸어줍니다.
        /// </summary>
        public static int FrameLimit = 9999;
    }
}
