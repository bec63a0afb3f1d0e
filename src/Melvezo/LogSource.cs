namespace Melvezo
{
    /// <summary>
    /// Unity: the entry came from the Unity console, so it is already there.
    /// </summary>
    public enum LogSource
    {
        Unity,
        Framework,
    }
}
