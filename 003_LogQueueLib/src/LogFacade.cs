using System;

namespace LogQueueLib
{
    public static class LogFacade
    {
        /// <summary>
        /// Replaceable factory; a string argument becomes the logger tag, any other object uses its
        /// type name.
        /// </summary>
        public static Func<object, ILogger> GetLogger { get; set; }

        static LogFacade()
        {
            GetLogger = extensionType =>
            {
                // A null argument yields the tag "null" instead of throwing.
                extensionType = extensionType ?? "null";
                string name = extensionType is string ? (string) extensionType : extensionType.GetType().Name;
                return new DefaultLogger(name);
            };
        }
    }
}
