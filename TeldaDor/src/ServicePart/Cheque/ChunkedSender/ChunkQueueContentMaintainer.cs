/*
 * Keeps one process-wide set of normalized cheque numbers for cheques that are queued or stored in
 * chunks, so callers can ask whether a cheque is already pending. All access goes through one
 * lock.
 */
using System.Collections.Generic;
using TeldaDor.ServicePart.Models.Cheque;

namespace TeldaDor.ServicePart.Cheque.ChunkedSender
{
    public static class ChunkQueueContentMaintainer
    {
        private static readonly HashSet<string> ChequesInQueue = new HashSet<string>();
        private static readonly object LockObject = new object();
      
        public static void RegisterCheque(ExtendedGenericChequeModel cheque)
        {
            if (cheque.CoreNormalizedModel != null)
            {
                lock (LockObject)
                {
                    // Cheques without a normalized model are never tracked. Numbers form a set:
                    // register two cheques with number A, unregister one, and IsInQueue reports
                    // false for A.
                    ChequesInQueue.Add(cheque.CoreNormalizedModel.Number);
                }
            }
        }

        public static void UnregisterCheque(ExtendedGenericChequeModel cheque)
        {
            if (cheque.CoreNormalizedModel != null)
            {
                lock (LockObject)
                {
                    ChequesInQueue.Remove(cheque.CoreNormalizedModel.Number);
                }
            }

        }

        public static bool IsInQueue(CoreNormalizedChequeModel cheque)
        {
            lock (LockObject)
            {
                return ChequesInQueue.Contains(cheque.Number);
            }
        }
    }
}
