/*
 * Severity levels and the single-method sink that every log entry passes through.
 */
namespace LogQueueLib
{
    public enum LoggingEventType
    {
        Debug,
        Information,
        Warning,
        Error,
        Fatal
    }

    public interface ILogger
    {
        void Log(LogEntry entry);
    }
}
