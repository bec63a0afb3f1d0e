/*
 * Kinds of log entry; Logger maps Info and Warning to their own levels, and both Error and
 * Exception to LogLevel.Error.
 */
namespace Melvezo
{
    public enum LogKind
    {
        Info,
        Warning,
        Error,
        Exception,
    }
}
