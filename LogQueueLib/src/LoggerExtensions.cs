/*
 * Shorthand methods that wrap a message or exception in a LogEntry of the matching severity and
 * pass it to the logger.
 */
namespace LogQueueLib
{
    public static class LoggerExtensions
    {
        public static void Info(this ILogger logger, string message)
        {
            logger.Log(new LogEntry(LoggingEventType.Information, message));
        }

        public static void Exception(this ILogger logger, System.Exception exception)
        {
            // With DefaultLogger, entries made here are not written because they carry an
            // exception.
            logger.Log(new LogEntry(LoggingEventType.Error, exception.Message, exception));
        }

        public static void Error(this ILogger logger, string message)
        {
            logger.Log(new LogEntry(LoggingEventType.Error, message));
        }
    }
}
