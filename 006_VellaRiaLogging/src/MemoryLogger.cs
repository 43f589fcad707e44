using System.Collections.Generic;

namespace VellaRia.Logging
{
    /// <summary> Does not save the logs in the file, stays in memory instead. Easily get via <see cref="Entries"/>. </summary>
    public class MemoryLogger : ILogger
    {
        private static readonly MemoryLogger _instance = new MemoryLogger();
        public static MemoryLogger Instance { get => _instance; }

        /// <summary>
        /// A plain List without locking; Entries hands out this same list, so callers see and can
        /// change it directly.
        /// </summary>
        private List<LogEntry> _logEntries;

        public List<LogEntry> Entries { get => _logEntries; }

        protected MemoryLogger()
        {
            _logEntries = new List<LogEntry>();
        }

        public void AddEntry(LogLevel level, string message)
        {
            this.AddEntry(new LogEntry(level, message));
        }

        public void AddEntry(LogEntry entry)
        {
            _logEntries.Add(entry);
        }
    }
}
