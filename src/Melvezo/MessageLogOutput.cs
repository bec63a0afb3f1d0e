namespace Melvezo
{
    /// <summary>
    /// Sends each entry on as a Logged message, queued so it may come from any thread.
    /// </summary>
    public class MessageLogOutput : Logger.IOutput
    {
        public class Logged : MessageBase
        {
            public LogEntry Entry;
        }

        public LogLevel OutputLevel { get; set; }
        public ILogFormatter Formatter { get; set; }

        public static void Register()
        {
            if (GameSystem.Logger.FindOutput<MessageLogOutput>() != null) return;
            GameSystem.Logger.AddOutput(new MessageLogOutput());
        }

        public void Log(LogEntry entry)
        {
            GameSystem.EnqueueDispatch(new Logged { Entry = entry });
        }

        public void Cleanup()
        {
        }
    }
}
