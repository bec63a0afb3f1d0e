using System;
using System.Collections;
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// The screen curtain on UIRoot/TransitionCanvas: its Foreground covers the screen (Out) or
    /// uncovers it (In), by fading or by closing a hole (Focus) around a point, and sends Ended
    /// when done. It catches the touches while shown. TransitionManager drives it for the game.
    /// </summary>
    public class TransitionModule : Module
    {
        public class Ended : MessageBase { }
        public class ForegroundClicked : MessageBase { }

        private static TransitionModule instance;

        [SceneObject("UIRoot/TransitionCanvas/Foreground")]
        private Image foreground;
        [SceneObject("UIRoot/TransitionCanvas/Foreground/Focus")]
        private RectTransform focusTr;
        [SceneObject("UIRoot/TransitionCanvas/Notice")]
        private Text noticeText;
        [SceneObject("UIRoot/TransitionCanvas/IllustrationBoard")]
        private RectTransform illustrationBoard;
        [SceneObject("UIRoot/TransitionCanvas/IllustrationNotice")]
        private RectTransform illustrationNotice;

        private Chore chore;

        public TransitionState State { get; private set; }

        public override void OnRegistered()
        {
            instance = this;
            State = TransitionState.TransitionOff;
            foreground.SetActive(false);
            noticeText.SetActive(false);
            illustrationBoard.SetActive(false);
            illustrationNotice.SetActive(false);
        }

        public override void OnUnregistering()
        {
            Smart.Cleanup(ref chore);
            if (instance == this)
                instance = null;
        }

        public static void Fade(TransitionDirection dir, float duration, Color color)
        {
            Play(dir, duration, Vector2.zero, (self, t) => self.Cover(new Color(color.r, color.g, color.b, color.a * t), 0f, 0f));
        }

        /// <summary>
        /// A hole closes to the point, or opens from it to the whole screen.
        /// </summary>
        public static void Point(TransitionDirection dir, float duration, Vector2 pos)
        {
            Play(dir, duration, pos, (self, t) => self.Cover(Color.black, 1f - t, 0f));
        }

        /// <summary>
        /// Like Point, with the hole's edge (TransitionOptions.FocusOuterRate) reaching past the
        /// screen when open.
        /// </summary>
        public static void Focus(TransitionDirection dir, float duration, Vector2 pos)
        {
            Play(dir, duration, pos, (self, t) => self.Cover(Color.black, (1f - t) * TransitionOptions.FocusOuterRate, 0f));
        }

        /// <summary>
        /// The curtain slides in from the right, and on out to the left.
        /// </summary>
        public static void PatternSwipe(TransitionDirection dir, float duration)
        {
            Play(dir, duration, Vector2.zero, (self, t) => self.Cover(Color.black, 0f, (dir == TransitionDirection.In ? t - 1f : 1f - t) * Screen.width));
        }

        /// <summary>
        /// Dims the screen to alpha around a hole of radius at pos (-1..1 across the screen),
        /// stretched by scale; Stop takes it away.
        /// </summary>
        public static void TutorialFocus(TransitionDirection dir, float duration, Vector2 pos, float alpha, float radius, Vector2 scale)
        {
            Play(dir, duration, pos, (self, t) =>
            {
                self.Cover(new Color(0f, 0f, 0f, alpha * t), radius, 0f);
                self.focusTr.localScale = new Vector3(radius * scale.x, radius * scale.y, 1f);
            });
        }

        public static void Stop()
        {
            var self = instance;
            if (self == null)
                return;
            Smart.Cleanup(ref self.chore);
            self.foreground.SetActive(false);
            self.State = TransitionState.TransitionOff;
        }

        public static void ShowNotice(string text)
        {
            if (instance == null)
                return;
            instance.noticeText.text = text;
            instance.noticeText.SetActive(true);
        }

        public static void HideNotice()
        {
            if (instance != null)
                instance.noticeText.SetActive(false);
        }

        public static RectTransform GetIllustrationBoard()
        {
            return instance != null ? instance.illustrationBoard : null;
        }

        public static void ShowIllustrationNotice()
        {
            if (instance != null)
                instance.illustrationNotice.SetActive(true);
        }

        public static void HideIllustrationNotice()
        {
            if (instance != null)
                instance.illustrationNotice.SetActive(false);
        }

        private static void Play(TransitionDirection dir, float duration, Vector2 pos, Action<TransitionModule, float> apply)
        {
            var self = instance;
            if (self == null)
            {
                Debug.LogError("TransitionModule is not registered");
                return;
            }
            Smart.Cleanup(ref self.chore);
            self.chore = Chore.Execute(self.PlayChore(dir, duration, pos, apply));
        }

        /// <summary>
        /// t runs from 0 (open) to 1 (covered); Ended goes out at least a frame after the start.
        /// </summary>
        private IEnumerator PlayChore(TransitionDirection dir, float duration, Vector2 pos, Action<TransitionModule, float> apply)
        {
            foreground.SetActive(true);
            focusTr.anchoredPosition = new Vector2(pos.x * Screen.width, pos.y * Screen.height) * 0.5f;
            if (dir != TransitionDirection.In)
            {
                State = TransitionState.TransitionOut;
                yield return Animate(duration, t => apply(this, t));
                State = TransitionState.TransitionOn;
            }
            if (dir != TransitionDirection.Out)
            {
                State = TransitionState.TransitionIn;
                yield return Animate(duration, t => apply(this, 1f - t));
                foreground.SetActive(false);
                State = TransitionState.TransitionOff;
            }
            chore = null;
            new Ended().Dispatch();
        }

        private static IEnumerator Animate(float duration, Action<float> apply)
        {
            var tracker = TimeTracker.Create(duration, ClockType.UnityFrameTime);
            do
            {
                yield return WaitFor.Update();
                apply(tracker.IntervalRate01);
            }
            while (!tracker.IsIntervalOver);
        }

        /// <summary>
        /// The curtain's colour, the radius of its hole (0: none) and its offset to the right.
        /// </summary>
        private void Cover(Color color, float hole, float offsetX)
        {
            foreground.color = color;
            focusTr.localScale = new Vector3(hole, hole, 1f);
            foreground.rectTransform.anchoredPosition = new Vector2(offsetX, 0f);
        }

        [Handler("TransitionCanvas/Foreground")]
        private void Handler(InputAssistant.Clicked msg)
        {
            new ForegroundClicked().Dispatch();
        }
    }
}
