namespace Melvezo
{
    /// <summary>
    /// Handlers run in this order, then in the order they were registered.
    /// </summary>
    public enum HandlerPriority
    {
        Early,
        Default,
        Late,
    }
}
