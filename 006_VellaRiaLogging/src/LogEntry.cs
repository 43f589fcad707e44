/*
 * Holds one immutable log record stamped with local time at construction and formats it as a
 * tab-separated line.
 */
using System;
using System.Text;

namespace VellaRia.Logging
{
    public class LogEntry
    {
        public DateTime DateTime { get; }
        public LogLevel Level { get; }
        public string Message { get; }

        public LogEntry(LogLevel level, string message)
        {
            this.DateTime = DateTime.Now;
            this.Level = level;
            this.Message = message;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.Level.ToString());
            sb.Append("\t");
            // Only hour, minute and second are written: 14:05:09 becomes 140509, giving
            // "Info<tab>140509<tab>message".
            sb.Append(this.DateTime.ToString("HHmmss"));
            sb.Append("\t");
            sb.Append(this.Message);
            return sb.ToString();
        }

    }
}
