using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// A modal popup built from its prefab. DialogModule sets it up and opens it; a button handler
    /// confirms or cancels it, which closes it with AutoClose (else the caller calls Close). Its
    /// messages go out with the dialog as their filter. "./" handlers are relative to Tr.
    /// </summary>
    public abstract class Dialog : ResettableEntity<RectTransform>
    {
        public abstract class DialogMessage : MessageBase
        {
            public Dialog Dialog;
        }

        public class Opening : DialogMessage { }
        public class Opened : DialogMessage { }
        public class Confirmed : DialogMessage { }
        public class Canceled : DialogMessage { }
        public class Closing : DialogMessage { }
        public class Closed : DialogMessage { }

        public static Dialog CurrentDialog { get { return DialogModule.CurrentDialog; } }

        public abstract string PrefabName { get; }
        public RectTransform Tr { get; protected set; }
        public DialogOptions Options { get; protected set; }
        /// <summary>
        /// Seconds from opening until the dialog cancels itself; 0 never.
        /// </summary>
        public float AutoClose { get; protected set; }

        public bool IsOpened { get; protected set; }
        public bool IsConfirmed { get; private set; }
        public bool IsCanceled { get; private set; }
        public bool IsClosing { get; private set; }
        public bool IsClosed { get; private set; }
        public DialogConfirmType ConfirmType { get; private set; }
        public DialogCancelType CancelType { get; private set; }

        /// <summary>
        /// Open and still waiting for its answer.
        /// </summary>
        public bool IsInteractable { get { return IsOpened && !IsConfirmed && !IsCanceled && !IsClosing && !IsClosed; } }

        /// <summary>
        /// What the answer carries back to the caller, e.g. the product id ("pid") picked.
        /// </summary>
        public readonly Dictionary<string, string> Params = new Dictionary<string, string>();
        protected string PopupOpenSound = "PopupOpen";
        protected string PopupCloseSound = "PopupClose";

        private Chore openChore;
        private Chore closeChore;
        private Chore timerChore;

        protected override bool OnSetup(RectTransform parentTr)
        {
            var go = PrefabPool.Spawn(PrefabName, parentTr, PrefabPool.NameOf(PrefabName));
            if (go == null)
                return false;
            Tr = go.transform.RectTransform();
            Tr.SetActive(false);
            DispatcherNodeComponent.Register(Tr, this);
            return true;
        }

        protected override void OnCleanup()
        {
            Smart.Cleanup(ref openChore);
            Smart.Cleanup(ref timerChore);
            // Tr stays set: callers still reach the despawned view after the close.
            if (Tr != null)
            {
                DispatcherNodeComponent.Unregister(Tr, this);
                PrefabPool.Despawn(Tr.gameObject);
            }
        }

        /// <summary>
        /// Run by DialogModule when the dialog's turn comes.
        /// </summary>
        internal void Open()
        {
            openChore = Chore.Execute(OpenChore());
        }

        private IEnumerator OpenChore()
        {
            new Opening { Dialog = this }.Dispatch(this);
            yield return InAnimation();
            IsOpened = true;
            new Opened { Dialog = this }.Dispatch(this);

            if (0 < AutoClose)
            {
                yield return WaitFor.GameSeconds(AutoClose);
                Cancel(DialogCancelType.None);
                Close();
            }
        }

        protected virtual IEnumerator InAnimation()
        {
            SoundModule.PlaySound(PopupOpenSound);
            Tr.SetActive(true);
            yield return DialogAnimation.ZoomIn(Tr, Options.HasFlag(DialogOptions.NoBackground) ? null : DialogModule.Background);
        }

        protected virtual IEnumerator OutAnimation()
        {
            SoundModule.PlaySound(PopupCloseSound, 1f, 0.2f);
            yield return DialogAnimation.ZoomOut(Tr, DialogModule.IsLastBackground(this) ? DialogModule.Background : null);
            Tr.SetActive(false);
        }

        public void Confirm(DialogConfirmType type)
        {
            if (!IsInteractable)
                return;
            IsConfirmed = true;
            ConfirmType = type;
            new Confirmed { Dialog = this }.Dispatch(this);
            if (Options.HasFlag(DialogOptions.AutoClose))
                Close();
        }

        public void Cancel(DialogCancelType type)
        {
            if (!IsInteractable)
                return;
            IsCanceled = true;
            CancelType = type;
            new Canceled { Dialog = this }.Dispatch(this);
            if (Options.HasFlag(DialogOptions.AutoClose))
                Close();
        }

        /// <summary>
        /// Takes input again after a confirm or cancel that did not close the dialog.
        /// </summary>
        public void ResetInput()
        {
            IsConfirmed = false;
            IsCanceled = false;
            ConfirmType = DialogConfirmType.None;
            CancelType = DialogCancelType.None;
        }

        /// <summary>
        /// Hides the dialog at once, without its out animation; it stays open until Close.
        /// </summary>
        public void Hide()
        {
            if (Tr != null)
                Tr.SetActive(false);
        }

        public void Close()
        {
            if (IsClosing || IsClosed)
                return;
            IsClosing = true;
            closeChore = Chore.Execute(CloseChore());
        }

        private IEnumerator CloseChore()
        {
            Smart.Cleanup(ref openChore);
            new Closing { Dialog = this }.Dispatch(this);
            if (IsOpened && Tr != null && Tr.GetActiveSelf())
                yield return OutAnimation();
            IsOpened = false;
            IsClosed = true;
            IsClosing = false;
            DialogModule.Remove(this);
            Cleanup();
            closeChore = null;
            new Closed { Dialog = this }.Dispatch(this);
        }

        /// <summary>
        /// A chore that ends with the dialog.
        /// </summary>
        public void SetTimerChore(Chore chore)
        {
            Smart.Cleanup(ref timerChore);
            timerChore = chore;
        }

        public IEnumerator WaitForOpening()
        {
            while (!IsOpened && !IsClosing && !IsClosed)
                yield return WaitFor.Update();
        }

        public IEnumerator WaitForInput()
        {
            while (!IsConfirmed && !IsCanceled && !IsClosing && !IsClosed)
                yield return WaitFor.Update();
        }

        public IEnumerator WaitForClosing()
        {
            while (!IsClosing && !IsClosed)
                yield return WaitFor.Update();
        }

        public IEnumerator WaitForClose()
        {
            while (!IsClosed)
                yield return WaitFor.Update();
        }
    }
}
