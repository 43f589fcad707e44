/*
 * Contract for loggers: add an entry by level and message, or prebuilt.
 */
namespace VellaRia.Logging
{
    public interface ILogger
    {
        void AddEntry(LogLevel level, string message);

        void AddEntry(LogEntry entry);
    }
}
