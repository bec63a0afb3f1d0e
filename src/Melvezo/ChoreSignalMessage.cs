namespace Melvezo
{
    /// <summary>
    /// Triggered by the first message of type T sent with a matching filter.
    /// </summary>
    public class ChoreSignalMessage<T> : ChoreSignalMessages where T : MessageBase
    {
        public ChoreSignalMessage(object filter)
        {
            Kind<T>(filter);
        }

        public new T Message
        {
            get { return base.Message as T; }
        }
    }
}
