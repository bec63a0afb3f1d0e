using UnityEngine;
using Melvezo;

namespace MT.Model {
    // 씬 전환 연출에 사용되는 옵션
    [DevVariableGroup]
    public static class TransitionOptions {
        /// <summary>
        /// Durations in seconds.
        /// </summary>
        public static float FocusCurtainTime = 0.6f;
        public static float PatternSwipeTime = 0.6f;

        /// <summary>
        /// The range from 1.00 to 1.50 makes the curtain at least as long as the focus area.
        /// </summary>
        [DevVariableRange(1.00f, 1.50f, 0, "F")]    //ffn : float형태 float value format    
        public static float FocusOuterRate = 1.05f; //커튼의 길이 비율

        /// <summary>
        /// Clamped to the range from 0.1 to 1.
        /// </summary>
        [DevVariableRange(0.1f, 1f, 0, "F")]
        public static float FocusInnerRate = 0.9f;  //Focus 원형이 커지는 비율
    }
}
