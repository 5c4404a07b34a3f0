using System.Threading;

namespace TeldaDor.ServicePart.JsonRpc
{
    /// <summary>
    /// Process-wide request ids: "1", "2", ... in the order requests are built.
    /// </summary>
    public static class RequestIdManager
    {
        private static long _lastId;

        public static string GetNextRequestId()
        {
            return Interlocked.Increment(ref _lastId).ToString();
        }
    }
}
