/*
 * Writes the tag, a colon and the message to the debug output, but only for entries with no
 * exception; severity is not written.
 */
using System.Diagnostics;

namespace LogQueueLib
{
    public class DefaultLogger : ILogger
    {
        private readonly string _tag;

        public DefaultLogger(string tag)
        {
            _tag = tag;
        }

        public void Log(LogEntry entry)
        {
            if (entry.Exception == null)
            {
                Debug.WriteLine(_tag + ":" + entry.Message);
            }
        }
    }
}
