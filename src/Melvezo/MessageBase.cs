namespace Melvezo
{
    /// <summary>
    /// A broadcast message. Every call goes to the current Cord's parts (GameSystem's on the main
    /// thread), so a message sent inside a Cord stays in that Cord.
    /// </summary>
    public abstract class MessageBase : MessageCore
    {
        public bool Dispatch(object filter = null)
        {
            return Cord.Current.GetDispatcher().Dispatch(null, this, filter);
        }

        public bool DispatchTo(object receiver, object filter = null)
        {
            return Cord.Current.GetDispatcher().Dispatch(receiver, this, filter);
        }

        /// <summary>
        /// Thread-safe: the message is dispatched when the queue is pumped.
        /// </summary>
        public void EnqueueDispatch(object filter = null)
        {
            Cord.Current.GetQueue().EnqueueDispatch(null, null, this, filter);
        }

        public void EnqueueDispatchTo(object receiver, object filter = null)
        {
            Cord.Current.GetQueue().EnqueueDispatch(null, receiver, this, filter);
        }

        public void DelayedDispatch(float delay, object filter = null)
        {
            Cord.Current.GetDelayedQueue().EnqueueDispatch(delay, null, this, filter);
        }
    }
}
