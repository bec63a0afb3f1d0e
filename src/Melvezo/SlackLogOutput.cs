namespace Melvezo
{
    /// <summary>
    /// The Slack remote log; it sends nothing anywhere from here (as SheetLogOutput), it only stands registered once.
    /// </summary>
    public class SlackLogOutput : Logger.IOutput
    {
        public LogLevel OutputLevel { get; set; }
        public ILogFormatter Formatter { get; set; }

        public static void Register(string webhookUrl, string channel, string deviceName)
        {
            if (GameSystem.Logger.FindOutput<SlackLogOutput>() != null) return;
            GameSystem.Logger.AddOutput(new SlackLogOutput());
        }

        public void Log(LogEntry entry)
        {
        }

        public void Cleanup()
        {
        }
    }
}
