using System;

namespace Melvezo
{
    /// <summary>
    /// A registered handler, pooled by HandlerPool. Invoke returns whether the handler ran (for a
    /// chain handler: whether it answered true).
    /// </summary>
    public abstract class HandlerBase
    {
        public HandlerDesc Desc { get; private set; }
        public Delegate Delegate { get; private set; }
        public bool IsRemoved { get; internal set; }
        internal int Serial;

        public virtual bool Setup(Delegate dg, HandlerDesc desc)
        {
            Delegate = dg;
            Desc = desc;
            IsRemoved = false;
            return true;
        }

        public virtual void Cleanup()
        {
            Delegate = null;
            Desc = null;
        }

        public abstract bool Invoke(MessageCore msg);
    }
}
