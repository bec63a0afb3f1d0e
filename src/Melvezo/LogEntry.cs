using System;

namespace Melvezo
{
    public struct LogEntry
    {
        public DateTime Time;
        public LogSource Source;
        public LogKind Kind;
        public LogLevel Level;
        public object Context;
        public string Message;
        public string Stacktrace;

        /// <summary>
        /// The output's formatter when it has one, else the message with the stack trace of an
        /// exception.
        /// </summary>
        public string Format(ILogFormatter formatter)
        {
            if (formatter != null) return formatter.Format(this);
            if (Kind == LogKind.Exception && !string.IsNullOrEmpty(Stacktrace)) return Message + "\n" + Stacktrace;
            return Message;
        }
    }
}
