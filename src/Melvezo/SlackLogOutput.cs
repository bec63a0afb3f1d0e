namespace Melvezo
{
    /// <summary>
    /// Hands each entry to SlackModule as a SendMessageReq.
    /// </summary>
    public class SlackLogOutput : Logger.IOutput
    {
        public LogLevel OutputLevel { get; set; }
        public ILogFormatter Formatter { get; set; }

        string webhookUrl;
        string channel;
        string deviceName;

        public static void Register(string webhookUrl, string channel, string deviceName)
        {
            if (GameSystem.Logger.FindOutput<SlackLogOutput>() != null) return;
            GameSystem.Logger.AddOutput(new SlackLogOutput { webhookUrl = webhookUrl, channel = channel, deviceName = deviceName });
        }

        public void Log(LogEntry entry)
        {
            var text = entry.Format(Formatter);
            // SlackModule logs an error for empty text, which would come back here.
            if (string.IsNullOrEmpty(text)) return;

            var req = new SlackModule.SendMessageReq { HookUrl = webhookUrl, Channel = channel, UserName = deviceName, Text = text };
            GameSystem.EnqueueRequest(req, null);
        }

        public void Cleanup()
        {
        }
    }
}
