/*
 * Holds dev-editable static settings that ToggleRecord reads when starting a GIF capture: encoding
 * values, capture mode, margins, output size and an open-on-finish flag.
 */
using UnityEngine;
using Melvezo;

namespace MT.Model {
    [DevVariableGroup]
    public static class AniGifOptions {
        [DevVariableRange(1, 30, 1)]
        public static int Quality = 10;
        public static int FrameRate = 15;
        public static int Repeat = 0;

        [DevVariableSeparator]
        public static GifCaptureMode CaptureMode;

        /// <summary>
        /// These are fractions of the screen in Proportional mode and pixels otherwise.
        /// </summary>
        public static float MarginLeft = 0;
        public static float MarginTop = 0;
        public static float MarginRight = 0;
        public static float MarginBottom = 0;

        [DevVariableSeparator]
        public static int ImageWidth = 320;
        public static int ImageHeight = 0;

        [DevVariableSeparator]
        public static bool OpenWhenCompleted = true;


    }
}
