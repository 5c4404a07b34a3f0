using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.Common.ErrorReporter.Exceptions;
using TeldaDor.ServicePart.Event;
using TeldaDor.ServicePart.Interactions.WWW;
using TeldaDor.ServicePart.Models;
using TeldaDor.ServicePart.Models.Cheque;
using TeldaDor.ServicePart.Utils;
using VelsaRo.SDK;
using Newtonsoft.Json;

namespace TeldaDor.ServicePart.Cheque.ChunkedSender
{
    /// <summary>
    /// Persisted cheque chunk
    /// Responsible for: persisting chunk and sending cheques
    /// In future it may be separate to the different files
    /// </summary>
    public class ChequeChunkPersistedModel
    {
        public string ChunkFileName { get; private set; }
        /// <summary>
        /// The queue is not locked. _fileLock only serialises access to the chunk file and is
        /// handed out by GetFileLockObject.
        /// </summary>
        private readonly Queue<ExtendedGenericChequeModel> _cheques;
        private readonly object _fileLock;
        private bool _completed;
        public Action<ExtendedGenericChequeModel> OnChequeAdded;
        public Action OnChunkComplete;
        public Action OnUnpersist;

        public int Size
        {
            get
            {
                return _cheques.Count;
            }
        }

        public ChequeChunkPersistedModel(String chunkFileName)
        {
            this.ChunkFileName = chunkFileName;
            _cheques = new Queue<ExtendedGenericChequeModel>();
            _fileLock = new object();
            _completed = false;
        }
        /// <summary>
        /// Add cheque to the chunk
        /// </summary>
        /// <param name="cheque">Cheque model</param>
        public void AddCheque(ExtendedGenericChequeModel cheque)
        {
            // A completed chunk takes no more cheques. OnChequeAdded fires after the enqueue, so
            // the handler already sees the cheque counted in Size.
            if (_completed)
                throw new InvalidOperationException("Can't add a cheque to the compleeted chunk");

            _cheques.Enqueue(cheque);
            if (OnChequeAdded != null)
                OnChequeAdded(cheque);
        }
        /// <summary>
        /// Try to get cheque from chunk
        /// </summary>
        /// <param name="cheque">cheque</param>
        /// <returns>true on success</returns>
        public bool TryGetCheque(out ExtendedGenericChequeModel cheque)
        {
            if (_cheques.Count > 0)
            {
                // Removes the cheque from memory only; the chunk file stays until Unpersist.
                cheque = _cheques.Dequeue();
                return true;
            }
            cheque = null;
            return false;
        }
        /// <summary>
        /// Get all cheques of the compleeted chunk
        /// </summary>
        /// <returns>list of cheques</returns>
        public List<ExtendedGenericChequeModel> GetAllCheques()
        {
            // Only a completed chunk can be drained. Draining empties the queue, so Size becomes
            // 0, Unpersist can proceed, and a second call returns an empty list.
            if (!_completed)
                throw new InvalidOperationException("Can't get all cheques from the uncompleeted chunk");
            
            var ret = _cheques.ToList();
            _cheques.Clear();
            return ret;
        }

        public object GetFileLockObject()
        {
            return _fileLock;
        }
        /// <summary>
        /// Mark chunk as compleeted - cheques in chunk are ready to send
        /// </summary>
        public void ChunkComplete()
        {
            // The flag is set before the handler runs, so the handler can already call
            // GetAllCheques.
            _completed = true;
            if (OnChunkComplete != null)
                OnChunkComplete();
        }
        /// <summary>
        /// Unpersist cheque chunk. Chunk file will be deleted
        /// </summary>
        public void Unpersist()
        {
            // Requires an empty queue. OnUnpersist runs before the file is deleted. A delete
            // failure is only logged, so the file can outlive the in-memory chunk.
            if (_cheques.Count > 0)
                throw new InvalidOperationException("Can't unpersist non empty chunk");
            if (OnUnpersist != null)
                OnUnpersist();
            lock (_fileLock)
            {
                try
                {
                    File.Delete(ChunkFileName);
                }
                catch (Exception ex)
                {
                    Log.Error(this, "Exeption during Unpersist chunk:" + ex.Message);
                }
            }
        }
    }
    /// <summary>
    /// Worker thread to the chunked sender queue. Getting chunk and then sends cheque 
    /// </summary>
    public class ChequeChunkSendWorker: BaseThread
    {
        /// <summary>
        /// Shared with other workers; each chunk is consumed by exactly one of them.
        /// </summary>
        private readonly BlockingCollection<ChequeChunkPersistedModel> _inputQueue;
        private String _currentDate;
        private readonly List<string> _failedChequeNumbers;
        private readonly RequestIntervalCounter _intervalCounter;
        private bool _run;

        public Action<ExtendedGenericChequeModel> ChequePreSendAction { get; set; }
        public Action<ExtendedGenericChequeModel> ChequePostSendAction { get; set; }
        public Action<ExtendedGenericChequeModel> ChequeSendAction { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inputQueue">Shared input queue. Additional collection parameter
        /// should be supplied from the outside. Recommendation - BlockingCollection</param>
        /// <param name="retryDelay">retry delay after error in milliseconds</param>
        public ChequeChunkSendWorker(BlockingCollection<ChequeChunkPersistedModel> inputQueue,int retryDelay)
        {
            _inputQueue = inputQueue;
            _failedChequeNumbers = new List<string>();
            // Delays in milliseconds, growing from 0 to 60000 (one minute).
            _intervalCounter = new RequestIntervalCounter(new List<ulong>
                {
                    0,
                    200,
                    500,
                    1000,
                    5000,
                    30000,
                    60000
                }, 100);
        }

        protected override void OnThreadStart()
        {
            _run = true;
        }
        /// <summary>
        /// Do send
        /// </summary>
        protected override void OnThreadRun()
        {
            try
            {
                // GetConsumingEnumerable blocks until a chunk arrives or adding is completed. Any
                // InvalidOperationException, including those raised by the chunk model inside
                // SendChunk, quietly ends this run.
                while (!_inputQueue.IsCompleted)
                {
                    foreach (var chunk in _inputQueue.GetConsumingEnumerable())
                    {
                        this.SendChunk(chunk);
                    }
                }
            }
            catch (InvalidOperationException) { }
        }

        protected override void OnThreadStop()
        {
            Log.Info(this, "Stopping chunk sender thread");
            // Clearing _run stops the per-cheque loop and the batch retry loop at their next
            // check.
            _run = false;
        }
        /// <summary>
        /// Send all cheques in the chunk and unpersist it
        /// </summary>
        /// <param name="chunk">chunk to send</param>
        private void SendChunk(ChequeChunkPersistedModel chunk)
        {
            Log.Info(this, string.Format("Start chunk pocessing at {0} chunk size {1}", Thread.CurrentThread.GetHashCode(), chunk.Size));
            if (ChequeSendAction != null)
            {
                ExtendedGenericChequeModel cheque;
                // If stopped mid-chunk, the remaining cheques stay queued and the chunk is not
                // unpersisted, so its file survives.
                while (_run && chunk.TryGetCheque(out cheque))
                {
                    if (ChequePreSendAction != null)
                        ChequePreSendAction(cheque);

                    ChequeSendAction(cheque);

                    if (ChequePostSendAction != null)
                        ChequePostSendAction(cheque);

                    ChunkQueueContentMaintainer.UnregisterCheque(cheque);
                }
                if (_run)
                    chunk.Unpersist();
            }
            else
            {
                // Batch mode needs a completed chunk, otherwise GetAllCheques throws. The cheques
                // leave the chunk before sending, but the file is deleted only after a successful
                // send.
                var chequeList = chunk.GetAllCheques();
                if (ChequePreSendAction != null)
                    chequeList.ForEach(ChequePreSendAction);

                // False only when stopped during retries. In that case there are no post actions
                // or unregistering, and the file is kept.
                if (SendChequeBatch(chequeList))
                {
                    if (ChequePostSendAction != null)
                        chequeList.ForEach(ChequePostSendAction);
                    chequeList.ForEach(ChunkQueueContentMaintainer.UnregisterCheque);
                    chunk.Unpersist();
                }
            }
            Log.Info(this, "Stop chunk pocessing at " + Thread.CurrentThread.GetHashCode());
        }

        /// <summary>
        /// Do send cheque batch
        /// </summary>
        /// <param name="cheques">Cheque batch to send</param>
        /// <returns>True when sending successful</returns>
        private bool SendChequeBatch(List<ExtendedGenericChequeModel> cheques)
        {
            //Clear failed list at midnight
            var nowDate = GetCurrentDate();
            // _currentDate starts null, so the first call also clears the list. Each cheque number
            // is reported at most once per local day.
            if (!nowDate.Equals(_currentDate))
            {
                _currentDate = nowDate;
                _failedChequeNumbers.Clear();
            }

            // Apply delta
            foreach (var extendedGenericChequeModel in cheques)
            {
                // DeltaWasAdded keeps the delta from being applied twice to a cheque sent again.
                // Ts is in seconds and Delta in milliseconds: Ts 100 with Delta 2500 gives (100000
                // + 2500) / 1000, i.e. 102.5 before any truncation by Ts's type.
                if (!extendedGenericChequeModel.DeltaWasAdded)
                {
                    // Convert from ms to s and to ms after delta applyied
                    extendedGenericChequeModel.Ts =
                        (extendedGenericChequeModel.Ts*1000 +
                         OtherDataModel.Instance.PosProfile.Delta)/1000;
                    extendedGenericChequeModel.DeltaWasAdded = true;
                }

            }

            var normalizedChequeModelList = cheques.FindAll(x =>
            {
                // Cheques without a normalised model are logged and left out of the request. They
                // are still post-processed, unregistered and deleted with the chunk on success.
                if (x.CoreNormalizedModel == null)
                {
                    Log.Error(this, "Null CoreNormalizedModel inside ExtendedGenericChequeModel: " + x.Id);
                    return false;
                }
                return true;
            })
                .Select(x => x.CoreNormalizedModel).ToList();

            bool sent = false;
            int tryCount = 0;
            
            // sent becomes true on success. Until then the batch is retried indefinitely
            // unless _run is cleared.
            while (!sent && _run)
            {
                // Waits and then loops, so _run is checked again between waits.
                if (!_intervalCounter.RequestAllowed())
                {
                    _intervalCounter.WaitIfNeed();
                    continue;
                }
                foreach (var norm in normalizedChequeModelList)
                {
                    Log.Info(this, "Going to send cheque " + norm.Number + (!string.IsNullOrEmpty(norm.PosExtId) ? " for " + norm.PosExtId : ""));
                }
                var request = new PurchaseRegisterBatchWwwRequest(normalizedChequeModelList);
                var result = request.Execute();

                if (result.Error == WwwRequestErrorType.OK)
                {
                    // Send stat event

                    if(tryCount > 1)
                        SuiteEventParams.SendEvent(SuiteEventParams.CreateDelayedChequeEvent(tryCount));
                    
                    sent = true;
                    _intervalCounter.ReportRequestResult(true);
                }
                else
                {
                    _intervalCounter.ReportRequestResult(false);
                    Log.Error(this, "Failed to execute PurchaseRegister, error: " + result.Error + ", retry in " + _intervalCounter.MsecRemain());

                    // Send error when needed
                    var number = normalizedChequeModelList.Count > 0 ? normalizedChequeModelList[0].Number : null;
                    // The first cheque's number stands for the whole batch, giving one report per
                    // batch per day; a batch without normalised cheques has none.
                    if (IsMirilorServerError(result.Error) && !_failedChequeNumbers.Contains(number))
                    {
                        #region Create Send Error exception param

                        object data = null;
                        if (result.Response != null && result.Response.Error != null)
                            data = result.Response.Error.Data;

                        #endregion

                        var exception = new GmSendNormalizedChequeApiException(request.GetRequestQueryString(),
                            request.GetRequestUrl(), data);

                        Common.ErrorReporter.ErrorReporter.ReportException(exception);

                        SuiteEventParams.SendEvent(
                            SuiteEventParams.CreateChequeSendErrorEvent(result.Error,
                                request.GetRequestQueryString(),
                                request.GetRequestUrl()));

                        _failedChequeNumbers.Add(number);
                    }

                    tryCount++;
                }

            }

            return sent;
        }

        /// <summary>
        /// Check is this error is code code for server error
        /// </summary>
        /// <param name="code">error code</param>
        /// <returns>true if this is mirilor server error</returns>
        private static bool IsMirilorServerError(int code)
        {
            // Server errors are codes at or below GiftomanErrorOffset, except unknown terminal,
            // blocked terminal and invalid signature. Those are retried without a report.
            return code <= BaseWwwRequest.GiftomanErrorOffset
                   && code != BaseWwwRequest.ServerUnknownTerminal
                   && code != BaseWwwRequest.ServerBlockedTerminal
                   && code != BaseWwwRequest.ServerInvalidSignature;
        }
        /// <summary>
        /// Return simple string date
        /// </summary>
        /// <returns></returns>
        private String GetCurrentDate()
        {
            long unixTimeMs = JavaSystem.CurrentTimeMillis();
            // Unix timestamp is seconds past epoch
            DateTime epoch = JavaSystem.Jan1St1970;
            DateTime localTime = epoch.AddMilliseconds(unixTimeMs).ToLocalTime();
            // Uses the local date, so the failed-number list resets at local midnight.
            return localTime.ToString(@"dd/MM/yyyy");
        }
    }
}
