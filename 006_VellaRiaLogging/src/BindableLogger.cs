/*
 * Provides one shared logger that keeps entries only in memory, in a collection wrapper whose
 * observable collection can be bound, for example to a list control. No file is written. Both
 * AddEntry overloads end in the same Add call.
 */
using System.Collections.ObjectModel;
using CollectionMtLib;

namespace VellaRia.Logging
{
    /// <summary>
    /// Can be bound everywhere (for example to a list control in the user interface)
    /// </summary>
    public class BindableLogger : ILogger
    {
        private static readonly BindableLogger _instance = new BindableLogger();
        public static BindableLogger Instance { get => _instance; }


        protected CollectionMtWithAsyncObservableCollectionReadOnlyCopy<LogEntry> _logEntries;
        /// <summary>
        /// Bind to this observable view rather than to the wrapper itself.
        /// </summary>
        public ObservableCollection<LogEntry> BindableLogEntries { get => _logEntries.ObsColl; }


        protected BindableLogger()
        {
            _logEntries = new CollectionMtWithAsyncObservableCollectionReadOnlyCopy<LogEntry>();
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
