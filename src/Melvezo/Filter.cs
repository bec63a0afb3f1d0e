namespace Melvezo
{
    /// <summary>
    /// Handler filters with a meaning of their own. This: the message's filter is the handler's
    /// owner.
    /// </summary>
    public enum Filter
    {
        This,
    }
}
