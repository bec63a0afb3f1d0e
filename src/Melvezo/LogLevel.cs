namespace Melvezo
{
    /// <summary>
    /// Severity of a log entry; an output takes entries at or above its OutputLevel.
    /// </summary>
    public enum LogLevel
    {
        Info,
        Warning,
        Error,
    }
}
