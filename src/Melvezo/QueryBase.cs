namespace Melvezo
{
    /// <summary>
    /// Asked of [Handler] methods returning bool, in order, until one answers true.
    /// </summary>
    public abstract class QueryBase : MessageCore
    {
        public bool Query()
        {
            return Cord.Current.GetDispatcher().Query(null, this, Filter);
        }
    }
}
