/*
 * Two dev-bound UI toggles, memory display and FPS display, both off by default.
 */
using UnityEngine;
using Melvezo;

namespace MT.Model {
    // UI 변수
    [DevVariableGroup]
    public static class UIOptions {
        [DevVariableBind]
        public static bool ShowMemory;
        [DevVariableBind]
        public static bool ShowFps = false;
    }
}
