namespace Melvezo
{
    /// <summary>
    /// Where content came from: the web, a cache that the server confirmed as latest, or a cache
    /// used because the server could not be reached.
    /// </summary>
    public enum LoadSource
    {
        None,
        Web,
        LatestCache,
        OfflineCache,
    }
}
