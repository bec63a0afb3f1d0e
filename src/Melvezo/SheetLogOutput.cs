using System;
using BestHTTP;

namespace Melvezo
{
    /// <summary>
    /// Posts each entry to the sheet script at Url as form fields time, kind and text. Config
    /// "SheetLogUrl", when set, is the script used instead of the one given.
    /// </summary>
    public class SheetLogOutput : Logger.IOutput
    {
        public LogLevel OutputLevel { get; set; }
        public ILogFormatter Formatter { get; set; }
        public string Url { get; private set; }

        public static void Register(string scriptUrl)
        {
            if (GameSystem.Logger.FindOutput<SheetLogOutput>() != null) return;
            var configured = GameSystem.Config["SheetLogUrl"];
            GameSystem.Logger.AddOutput(new SheetLogOutput { Url = configured.IsNullOrEmpty() ? scriptUrl : configured });
        }

        public void Log(LogEntry entry)
        {
            var req = new HTTPRequest(new Uri(Url), HTTPMethods.Post);
            req.AddField("time", entry.Time.ToString("yyyy-MM-dd HH:mm:ss.fff"), System.Text.Encoding.UTF8);
            req.AddField("kind", entry.Kind.ToString(), System.Text.Encoding.UTF8);
            req.AddField("text", entry.Format(Formatter), System.Text.Encoding.UTF8);
            req.Send();
        }

        public void Cleanup()
        {
        }
    }
}
