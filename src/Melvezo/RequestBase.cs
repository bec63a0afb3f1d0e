namespace Melvezo
{
    /// <summary>
    /// A request is taken by one [RequestHandler] and answered with Reply(). The dispatcher keeps
    /// the Cord it came from, so a reply made on another thread goes back there.
    /// </summary>
    public abstract class RequestBase : MessageCore
    {
        internal Cord Origin;
        internal object ReplyAs;

        public bool Request()
        {
            return Cord.Current.GetDispatcher().Request(this, (object)null, Filter);
        }

        public bool Reply()
        {
            return Cord.Current.GetDispatcher().Reply(this);
        }
    }
}
