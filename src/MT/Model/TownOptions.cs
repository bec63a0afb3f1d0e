using UnityEngine;
using Melvezo;

namespace MT.Model {
    /// <summary>
    /// Town screen tuning.
    /// </summary>
    [DevVariableGroup]
    public static class TownOptions {
        [DevVariableBind]
        public static bool FacebookSuggestTest;
        /// <summary>
        /// The minimum level for the Facebook suggestion.
        /// </summary>
        public static int FacebookSuggestMinLevel = 5;

        /// <summary>
        /// 그룹형 메뉴 아이템 교체 속도
        /// </summary>
        public static float GroupMenuSwapTime = 5;
    }
}
