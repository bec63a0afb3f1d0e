using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Writes to the Unity console. Entries that came from the Unity console are skipped, since
    /// writing them again would loop.
    /// </summary>
    public class UnityLogOutput : Logger.IOutput
    {
        public LogLevel OutputLevel { get; set; }
        public ILogFormatter Formatter { get; set; }

        public static void Register()
        {
            if (GameSystem.Logger.FindOutput<UnityLogOutput>() != null) return;
            GameSystem.Logger.AddOutput(new UnityLogOutput());
        }

        public void Log(LogEntry entry)
        {
            if (entry.Source == LogSource.Unity) return;

            var text = entry.Format(Formatter);
            switch (entry.Kind)
            {
            case LogKind.Info:
                Debug.Log(text);
                break;
            case LogKind.Warning:
                Debug.LogWarning(text);
                break;
            default:
                Debug.LogError(text);
                break;
            }
        }

        public void Cleanup()
        {
        }
    }
}
