using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Shows the dialogs under UIRoot/DialogCanvas. A dialog shown while another is open waits in
    /// a queue until the open ones close, unless it is a child (ChildDialog) of the current one.
    /// The canvas' Background dims behind them and its Touch takes the touches around them.
    /// </summary>
    public class DialogModule : Module
    {
        private static DialogModule instance;

        private readonly List<Dialog> stack = new List<Dialog>();
        private readonly List<Dialog> queue = new List<Dialog>();

        [SceneObject("UIRoot/DialogCanvas")]
        private RectTransform canvasTr;
        [SceneObject("UIRoot/DialogCanvas/Background")]
        private CanvasGroup background;
        [SceneObject("UIRoot/DialogCanvas/Touch")]
        private RectTransform touchTr;

        public static Dialog CurrentDialog
        {
            get { return instance != null && 0 < instance.stack.Count ? instance.stack[instance.stack.Count - 1] : null; }
        }

        internal static CanvasGroup Background { get { return instance != null ? instance.background : null; } }

        public override void OnRegistered()
        {
            instance = this;
            Refresh();
        }

        public override void OnUnregistering()
        {
            foreach (var dialog in new List<Dialog>(stack))
                dialog.Cleanup();
            foreach (var dialog in new List<Dialog>(queue))
                dialog.Cleanup();
            stack.Clear();
            queue.Clear();
            if (instance == this)
                instance = null;
        }

        /// <summary>
        /// The dialog is set up at once (its Tr can be filled in), and opened when its turn comes.
        /// </summary>
        public static void Show(Dialog dialog)
        {
            var self = instance;
            if (self == null)
            {
                Debug.LogError("DialogModule.Show(): DialogModule is not registered: " + dialog.GetType().Name);
                return;
            }
            if (!dialog.Setup(self.canvasTr))
            {
                Debug.LogError("DialogModule.Show(): Can't set up " + dialog.GetType().Name);
                return;
            }
            if (self.stack.Count == 0 || dialog.Options.HasFlag(DialogOptions.ChildDialog))
                self.Open(dialog);
            else
                self.queue.Add(dialog);
        }

        public bool AnyVisible()
        {
            return 0 < stack.Count;
        }

        public int GetQueueLength()
        {
            return queue.Count;
        }

        /// <summary>
        /// Whether no other open dialog keeps the background on.
        /// </summary>
        internal static bool IsLastBackground(Dialog dialog)
        {
            if (instance == null || dialog.Options.HasFlag(DialogOptions.NoBackground))
                return false;
            return !instance.stack.Exists(d => d != dialog && !d.Options.HasFlag(DialogOptions.NoBackground));
        }

        internal static void Remove(Dialog dialog)
        {
            var self = instance;
            if (self == null)
                return;
            self.queue.Remove(dialog);
            if (self.stack.Remove(dialog) && self.stack.Count == 0 && 0 < self.queue.Count)
            {
                var next = self.queue[0];
                self.queue.RemoveAt(0);
                self.Open(next);
            }
            self.Refresh();
        }

        private void Open(Dialog dialog)
        {
            canvasTr.SetActive(true);
            stack.Add(dialog);
            Refresh();
            dialog.Open();
        }

        /// <summary>
        /// Background and Touch sit right under the top dialog while any dialog is open.
        /// </summary>
        private void Refresh()
        {
            var top = CurrentDialog;
            if (background != null)
            {
                bool dim = stack.Exists(d => !d.Options.HasFlag(DialogOptions.NoBackground));
                background.SetActive(dim);
                if (!dim)
                    background.alpha = 0f;
                background.transform.SetAsLastSibling();
            }
            if (touchTr != null)
            {
                touchTr.SetActive(top != null);
                touchTr.SetAsLastSibling();
            }
            if (top != null)
                top.Tr.SetAsLastSibling();
        }

        [Handler("DialogCanvas/Touch")]
        private void Handler_Touch(InputAssistant.Clicked msg)
        {
            var top = CurrentDialog;
            if (top != null && top.Options.HasFlag(DialogOptions.CancelWhenTouchOutside))
                top.Cancel(DialogCancelType.Background);
        }

        [Handler]
        private void Handler(BackKeyModule.CloseDialogCall msg)
        {
            var dialog = msg.Dialog;
            if (dialog == null || dialog != CurrentDialog)
                return;
            if (dialog.Options.HasFlag(DialogOptions.ConfirmWhenEscpae))
                dialog.Confirm(DialogConfirmType.Ok);
            else
                dialog.Cancel(DialogCancelType.Close);
        }
    }
}
