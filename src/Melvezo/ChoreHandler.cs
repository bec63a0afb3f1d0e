using System;
using System.Collections;

namespace Melvezo
{
    /// <summary>
    /// Runs a coroutine handler as a Chore. Single* schemes ignore a message while the last chore
    /// runs, SingleReboot* cancel it and start again; *Managed chores are cancelled when the
    /// handler is removed.
    /// </summary>
    public class ChoreHandler<T> : HandlerBase where T : class
    {
        private Func<T, IEnumerator> func;
        private Chore chore;

        public override bool Setup(Delegate dg, HandlerDesc desc)
        {
            func = dg as Func<T, IEnumerator>;
            return func != null && base.Setup(dg, desc);
        }

        public override void Cleanup()
        {
            var scheme = Desc.Scheme;
            if ((scheme == ChoreScheme.SingleManaged || scheme == ChoreScheme.SingleRebootManaged) && chore != null && chore.IsExecuting)
            {
                chore.Cancel();
            }
            chore = null;
            func = null;
            base.Cleanup();
        }

        public override bool Invoke(MessageCore msg)
        {
            switch (Desc.Scheme)
            {
            case ChoreScheme.Single:
            case ChoreScheme.SingleManaged:
                if (chore != null && chore.IsExecuting)
                {
                    return false;
                }
                break;

            case ChoreScheme.SingleReboot:
            case ChoreScheme.SingleRebootManaged:
                if (chore != null && chore.IsExecuting)
                {
                    chore.Cancel();
                }
                break;

            default:
                Chore.Execute(func, msg as T);
                return true;
            }

            chore = Chore.Create(func, msg as T);
            chore.Execute();
            return true;
        }
    }
}
