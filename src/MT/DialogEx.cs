using System.Collections;

namespace MT
{
    /// <summary>
    /// Waits on a dialog from a chore; a null dialog is waited on as already closed.
    /// </summary>
    public static class DialogEx
    {
        public static IEnumerator WaitForClose(Dialog dialog)
        {
            if (dialog != null)
                yield return dialog.WaitForClose();
        }

        public static IEnumerator WaitForClosing(Dialog dialog)
        {
            if (dialog != null)
                yield return dialog.WaitForClosing();
        }

        public static IEnumerator WaitForInput(Dialog dialog)
        {
            if (dialog != null)
                yield return dialog.WaitForInput();
        }
    }
}
