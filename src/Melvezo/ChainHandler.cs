using System;

namespace Melvezo
{
    /// <summary>
    /// A handler returning bool; true stops a query or request from going further.
    /// </summary>
    public class ChainHandler<T> : HandlerBase where T : class
    {
        private Func<T, bool> func;

        public override bool Setup(Delegate dg, HandlerDesc desc)
        {
            func = dg as Func<T, bool>;
            return func != null && base.Setup(dg, desc);
        }

        public override void Cleanup()
        {
            func = null;
            base.Cleanup();
        }

        public override bool Invoke(MessageCore msg)
        {
            return func(msg as T);
        }
    }
}
