/*
 * Fills an observable collection with ten trace-level log entries at construction, giving a fixed
 * set of sample log data.
 */
using System.Collections.ObjectModel;

using VellaRia.Logging;

namespace ColorManagementTool
{
    public class DesignTimeLogging
    {
        public ObservableCollection<LogEntry> LogEntries { get; }

        public DesignTimeLogging()
        {
            LogEntries = new ObservableCollection<LogEntry>();
            // Produces messages "entry #0" through "entry #9".
            for(int i = 0; i< 10;i++)
            {
                LogEntries.Add(new LogEntry(LogLevel.Trace, $"entry #{i}"));
            }
        }
    }
}
