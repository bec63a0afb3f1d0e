/*
 * Turns a log entry into its text; FileLogOutput passes its formatter to LogEntry.Format.
 */
namespace Melvezo
{
    public interface ILogFormatter
    {
        string Format(LogEntry entry);
    }
}
