namespace Melvezo
{
    /// <summary>
    /// Output for a sheet script at Url. Nothing in this build posts to it, so entries stop here.
    /// </summary>
    public class SheetLogOutput : Logger.IOutput
    {
        public LogLevel OutputLevel { get; set; }
        public ILogFormatter Formatter { get; set; }
        public string Url { get; private set; }

        public static void Register(string scriptUrl)
        {
            if (GameSystem.Logger.FindOutput<SheetLogOutput>() != null) return;
            GameSystem.Logger.AddOutput(new SheetLogOutput { Url = scriptUrl });
        }

        public void Log(LogEntry entry)
        {
        }

        public void Cleanup()
        {
        }
    }
}
