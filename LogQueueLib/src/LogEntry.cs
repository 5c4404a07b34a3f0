/*
 * Immutable log entry holding a severity, a message and an optional exception; construction fails
 * on a null or empty message, so each entry carries text.
 */
using System;

namespace LogQueueLib
{
    public class LogEntry
    {
        public readonly LoggingEventType Severity;
        public readonly string Message;
        public readonly Exception Exception;

        public LogEntry(LoggingEventType severity, string message, Exception exception = null)
        {
            if (message == null) throw new ArgumentNullException("message");
            if (message == string.Empty) throw new ArgumentException("empty", "message");

            Severity = severity;
            Message = message;
            Exception = exception;
        }
    }
}
