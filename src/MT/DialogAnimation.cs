/*
 * Coroutines that pop a dialog in and out. ZoomIn and ZoomOut both call the shared Zoom loop,
 * which scales the dialog between 0 and 1 with an easing curve and fades the optional background
 * towards the same end value. With setActive, ZoomIn shows the objects before the tween and
 * ZoomOut hides them after it finishes.
 */
using System;
using System.Collections;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// The popup tweens: the dialog scales up from nothing (or down to nothing) while its
    /// background fades in (or out). With setActive the objects are shown before the zoom in and
    /// hidden after the zoom out.
    /// </summary>
    public static class DialogAnimation
    {
        /// <summary>
        /// Durations are measured on the Unity frame-time clock that Zoom uses.
        /// </summary>
        private const float ZOOM_IN_DURATION = 0.3f;
        private const float ZOOM_OUT_DURATION = 0.2f;

        public static IEnumerator ZoomIn(RectTransform dialogTr, CanvasGroup background, bool setActive = false)
        {
            if (setActive)
            {
                dialogTr.SetActive(true);
                if (background != null)
                    background.SetActive(true);
            }
            yield return Zoom(dialogTr, background, 0f, 1f, ZOOM_IN_DURATION, Easing.BackOut);
        }

        public static IEnumerator ZoomOut(RectTransform dialogTr, CanvasGroup background, bool setActive = false)
        {
            yield return Zoom(dialogTr, background, 1f, 0f, ZOOM_OUT_DURATION, Easing.BackIn);
            if (setActive)
            {
                dialogTr.SetActive(false);
                if (background != null)
                    background.SetActive(false);
            }
        }

        /// <summary>
        /// from and to serve as both the scale ends and the background's alpha target: zooming in
        /// fades to 1 and zooming out fades to 0.
        /// </summary>
        private static IEnumerator Zoom(RectTransform dialogTr, CanvasGroup background, float from, float to, float duration, Func<float, float> easing)
        {
            // The fade starts from the background's current alpha, so a half-faded background
            // continues from where it is rather than jumping.
            float alphaFrom = background != null ? background.alpha : 0f;
            var tracker = TimeTracker.Create(duration, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                float t = tracker.IntervalRate01;
                // LerpUnclamped keeps the easing's overshoot, so a back-out curve can briefly
                // scale the dialog past 1 before it settles.
                dialogTr.localScale = Vector3.one * Mathf.LerpUnclamped(from, to, easing(t));
                if (background != null)
                    background.alpha = Mathf.Lerp(alphaFrom, to, t);
                yield return WaitFor.Update();
            }
            // After the loop the exact end values are set, because the last frame may stop short
            // of t = 1.
            dialogTr.localScale = Vector3.one * to;
            if (background != null)
                background.alpha = to;
        }
    }
}
