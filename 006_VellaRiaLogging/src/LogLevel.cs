/*
 * Severity levels ordered from Trace (0) up to Fatal (4).
 */
namespace VellaRia.Logging
{
    public enum LogLevel
    {
        Trace = 0,
        Info = 1,
        Warn = 2,
        Error = 3,
        Fatal = 4
    }
}
