/*
 * Gives the current time as whole milliseconds since the Unix epoch in UTC.
 */
using System;

namespace TeldaDor.Common
{
    public static class JavaSystem
    {
        public static readonly DateTime Jan1St1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long CurrentTimeMillis()
        {
            var t = (DateTime.Now.ToUniversalTime() - Jan1St1970);
            // The cast drops fractions, e.g. 1.9 ms gives 1.
            return (long)t.TotalMilliseconds;
        }
    }
}
