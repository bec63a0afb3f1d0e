/*
 * A log output that appends each entry as a timestamped line to a text file; Register installs it
 * into GameSystem.Logger. Log and Cleanup share a lock, so a write never meets a writer being
 * disposed, and once Cleanup has run, further entries are dropped.
 */
using System.IO;

namespace Melvezo
{
    /// <summary>
    /// Writes one line per entry, "time [Kind] text", to a file.
    /// </summary>
    public class FileLogOutput : Logger.IOutput
    {
        public LogLevel OutputLevel { get; set; }
        public ILogFormatter Formatter { get; set; }

        readonly object lockObj = new object();
        StreamWriter writer;

        public static void Register(string path, bool append, bool autoFlush)
        {
            // Only one file output is installed; a second Register does nothing, even with another
            // path.
            if (GameSystem.Logger.FindOutput<FileLogOutput>() != null) return;

            // Path.GetFullPath yields a directory even for a bare file name, so the log file's
            // directory exists before the writer opens the file.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var output = new FileLogOutput();
            output.writer = new StreamWriter(path, append) { AutoFlush = autoFlush };
            GameSystem.Logger.AddOutput(output);
        }

        public void Log(LogEntry entry)
        {
            lock (lockObj)
            {
                if (writer == null) return;
                // The time is written to the millisecond, and the text comes from entry.Format
                // using this output's Formatter.
                writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", entry.Time, entry.Kind, entry.Format(Formatter));
            }
        }

        public void Cleanup()
        {
            lock (lockObj)
            {
                if (writer == null) return;
                writer.Dispose();
                writer = null;
            }
        }
    }
}
