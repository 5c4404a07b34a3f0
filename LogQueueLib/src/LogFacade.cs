/*
 * Holds a replaceable logger factory; by default it tags a DefaultLogger with a string owner
 * itself, otherwise with the owner's type name, or with "null".
 */
using System;

namespace LogQueueLib
{
    public static class LogFacade
    {
        public static Func<object, ILogger> GetLogger { get; set; }

        static LogFacade()
        {
            GetLogger = owner =>
            {
                owner = owner ?? "null";
                string name = owner is string ? (string) owner : owner.GetType().Name;
                return new DefaultLogger(name);
            };
        }
    }
}
