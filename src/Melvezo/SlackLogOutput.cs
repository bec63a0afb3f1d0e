namespace Melvezo
{
    /// <summary>
    /// The Slack remote log: each entry goes to the web hook as SlackModule's SendMessageReq, queued
    /// so it may come from any thread, sent under the device's name. Config "SlackLogHookUrl", when
    /// set, is the web hook used instead of the one given.
    /// </summary>
    public class SlackLogOutput : Logger.IOutput
    {
        public LogLevel OutputLevel { get; set; }
        public ILogFormatter Formatter { get; set; }
        public string HookUrl { get; private set; }
        public string Channel { get; private set; }
        public string DeviceName { get; private set; }

        public static void Register(string webhookUrl, string channel, string deviceName)
        {
            if (GameSystem.Logger.FindOutput<SlackLogOutput>() != null) return;
            var configured = GameSystem.Config["SlackLogHookUrl"];
            GameSystem.Logger.AddOutput(new SlackLogOutput
            {
                HookUrl = configured.IsNullOrEmpty() ? webhookUrl : configured,
                Channel = channel,
                DeviceName = deviceName,
            });
        }

        public void Log(LogEntry entry)
        {
            var req = new SlackModule.SendMessageReq
            {
                HookUrl = HookUrl,
                Text = "[" + entry.Kind + "] " + entry.Format(Formatter),
                Channel = Channel,
                UserName = DeviceName,
            };
            GameSystem.EnqueueRequest(req, null);
        }

        public void Cleanup()
        {
        }
    }
}
