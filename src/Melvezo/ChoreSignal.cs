namespace Melvezo
{
    /// <summary>
    /// Something a chore can wait for; the chore goes on once it is triggered. A chore that stops
    /// while waiting cancels the signal, unless the signal is sharable.
    /// </summary>
    public class ChoreSignal
    {
        private bool triggered;
        private bool canceled;

        public bool IsSharable { get; protected set; }

        public bool IsTriggered
        {
            get
            {
                if (!triggered && !canceled)
                    Poll();
                return triggered;
            }
        }

        protected void Trigger()
        {
            if (!canceled)
                triggered = true;
        }

        public virtual void Cancel()
        {
            canceled = true;
        }

        /// <summary>
        /// Called while the signal is read and not yet triggered: signals that follow a clock
        /// trigger themselves here.
        /// </summary>
        protected virtual void Poll()
        {
        }
    }
}
