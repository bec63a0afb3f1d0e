using UnityEngine;
using Melvezo;

namespace MT.Model {
    /// <summary>
    /// Tuning values for difficulty control.
    /// </summary>
    [DevVariableGroup]
    public static class DifficultyOptions {
        /// <summary>
        /// Left at the enum default unless set.
        /// </summary>
        public static Difficulty Tier;
        public static int DefaultLevel = 130;
        public static int ControlStartTurnMin = 3;
        public static int ControlStartTurnMax = 5;
        /// <summary>
        /// A progress ratio; 1 means the full range.
        /// </summary>
        public static float ControlCutByProgress = 1f;

        public static int DifficultyLevelDeltaBoost = 20;
        public static int DifficultyLevelDeltaBoost2 = 40;   //연패 성공시 10번 성공전
        public static int DifficultyLevelDelta = 2;   //일반스테이지
        public static int DifficultyLevelDeltaOnDifficultLevel = 1;   //보충 스테이지
        
        public static float AssistCheck = 0.5f; //보조가 체크되는 진행도
        public static float AssistProgress = 0.25f;   //보조가 진행되는 진행도
        public static int AssistTierStep = 1;   //보조에 연패 성공시 감소량
        public static float AllowDifficultyLevelProgressWhenGiveUp = 0.75f; // 포기시 허용되는 진행도
    }
}
