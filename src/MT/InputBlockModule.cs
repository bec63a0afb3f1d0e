using System;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Blocks the touches with UIRoot/InputBlockCanvas (its Blocker covers the screen) from Block
    /// until Allow; a Block while blocked only changes the message (BillingModule blocks again
    /// before one Allow). The style's dimmed Background and Waiting sign, the
    /// message and a button show a moment later (at once when not delayed) while Visible.
    /// </summary>
    public class InputBlockModule : Module
    {
        [Flags]
        public enum Style
        {
            None = 0,
            Background = 1 << 0,
            Waiting = 1 << 1,
        }

        public class ButtonClicked : MessageBase { }

        private const float SHOW_DELAY = 0.5f;

        private static InputBlockModule instance;

        [SceneObject("UIRoot/InputBlockCanvas")]
        private RectTransform canvasTr;
        [SceneObject("UIRoot/InputBlockCanvas/Background")]
        private RectTransform backgroundTr;
        [SceneObject("UIRoot/InputBlockCanvas/Waiting")]
        private RectTransform waitingTr;
        [SceneObject("UIRoot/InputBlockCanvas/MessageText")]
        private Text messageText;
        [SceneObject("UIRoot/InputBlockCanvas/Button")]
        private RectTransform buttonTr;
        [SceneObject("UIRoot/InputBlockCanvas/Button/Text")]
        private Text buttonText;

        private bool blocked;
        private Style style;
        private float showTime;
        private bool shown;
        private bool visible = true;

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                Refresh();
            }
        }

        public override void OnRegistered()
        {
            instance = this;
            Refresh();
        }

        public override void OnUnregistering()
        {
            if (instance == this)
                instance = null;
        }

        public static void Block(string message = null, Style style = Style.None, bool delayed = true)
        {
            Block(message, null, style, delayed);
        }

        /// <summary>
        /// With buttonText a button shows, whose click sends ButtonClicked.
        /// </summary>
        public static void Block(string message, string buttonText, Style style, bool delayed = true)
        {
            var self = instance;
            if (self == null)
                return;
            self.blocked = true;
            self.style = style;
            self.messageText.text = message ?? string.Empty;
            self.buttonText.text = buttonText ?? string.Empty;
            self.buttonTr.SetActive(false);
            self.shown = false;
            self.showTime = delayed ? Time.unscaledTime + SHOW_DELAY : 0f;
            self.Refresh();
        }

        /// <summary>
        /// Takes the block back; Blocks do not stack, so all (as callers pass it) changes nothing.
        /// </summary>
        public static void Allow(bool all = false)
        {
            var self = instance;
            if (self == null || !self.blocked)
                return;
            self.blocked = false;
            self.Refresh();
        }

        public override void Update()
        {
            if (blocked && !shown && showTime <= Time.unscaledTime)
            {
                shown = true;
                Refresh();
            }
        }

        private void Refresh()
        {
            if (canvasTr == null)
                return;
            canvasTr.SetActive(blocked);
            if (!blocked)
                shown = false;
            bool show = visible && (shown || (blocked && showTime <= Time.unscaledTime));
            backgroundTr.SetActive(show && style.HasFlag(Style.Background));
            waitingTr.SetActive(show && style.HasFlag(Style.Waiting));
            messageText.SetActive(show && !string.IsNullOrEmpty(messageText.text));
            buttonTr.SetActive(show && !string.IsNullOrEmpty(buttonText.text));
        }

        [Handler("InputBlockCanvas/Button")]
        private void Handler(InputAssistant.Clicked msg)
        {
            new ButtonClicked().Dispatch();
        }
    }
}
