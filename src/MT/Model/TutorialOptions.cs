/*
 * Dev-editable tutorial settings: a bound on/off switch, a quest-list popup level limit and a
 * touch wait in seconds.
 */
using UnityEngine;
using Melvezo;

namespace MT.Model {
    [DevVariableGroup]
    public static class TutorialOptions {
        [DevVariableBind]
        public static bool IsTutorialOn = true;
        public static int AutoQuestListPopUpLevelUntil = 11;

        public static float TouchTutorialWaitSeconds = 0.75f;
    }
}
