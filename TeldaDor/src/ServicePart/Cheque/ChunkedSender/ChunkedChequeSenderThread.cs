/*
 * Batches incoming cheques into persisted chunks and hands finished chunks to a pool of send
 * workers. Add puts a cheque on an input queue, and the run loop moves it into the current chunk.
 * A chunk is closed and queued for sending when it reaches the size limit, or when the delay timer
 * fires while it holds at least one cheque. On start, chunks already in storage are queued first.
 * On stop, the input queue is drained, the last chunk is completed and the workers are stopped.
 */
using System;
using System.IO;
using TeldaDor.Common;
using TeldaDor.ServicePart.Models.Cheque;
using TeldaDor.ServicePart.Utils;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace TeldaDor.ServicePart.Cheque.ChunkedSender
{
	public class ChunkedChequeSenderThread:BaseThread
	{
		private readonly string _storagePath;
		private readonly int _maxChequesPerChunk;
		private readonly int _chequeDelayThreshold;
		private readonly int _sendWorkersNo;
		private readonly int _sendAfterFailDelay;
		private readonly object _workerListSyncObj = new object();

		private readonly BlockingCollection<ExtendedGenericChequeModel> _inputChequesQueue;
		private readonly BlockingCollection<ChequeChunkPersistedModel> _outputChunksQueue;

		private ChequeChunkPersistedModel _currentChunk;
		private readonly object _currentChunkLockObject;
	    private readonly System.Timers.Timer _chequeDelayTimer;
		private readonly List<ChequeChunkSendWorker> _workersList;

		public static ChunkedChequeSenderThread Instance { get; private set;}

		public static void Init(string storagePath, int maxChequesPerChunk, int chequeDelayThreshold, int sendWorkersNo, int sendAfterFailDelay)
		{
			Directory.CreateDirectory(storagePath);
		    Instance = new ChunkedChequeSenderThread(storagePath, maxChequesPerChunk, chequeDelayThreshold, sendWorkersNo, sendAfterFailDelay);
		}

		public ChunkedChequeSenderThread(string storagePath, int maxChequesPerChunk, int chequeDelayThreshold, int sendWorkersNo, int sendAfterFailDelay)
		{
			_storagePath = storagePath;
			_maxChequesPerChunk = maxChequesPerChunk;
			_chequeDelayThreshold = chequeDelayThreshold;
			_sendWorkersNo = sendWorkersNo;
			_sendAfterFailDelay = sendAfterFailDelay;

			// The interval is in milliseconds and the timer repeats. With threshold 5000 and 100
			// cheques per chunk, a chunk closes at its 100th cheque or at the next tick, whichever
			// comes first. Rotation does not restart the timer, so a chunk may close sooner than
			// one full interval after it opened.
			_chequeDelayTimer =  new System.Timers.Timer(chequeDelayThreshold);
			_currentChunkLockObject = new object();
			_inputChequesQueue = new BlockingCollection<ExtendedGenericChequeModel>();
			_outputChunksQueue = new BlockingCollection<ChequeChunkPersistedModel>();
			_workersList = new List<ChequeChunkSendWorker>();

			_chequeDelayTimer.Elapsed += (sender, e) =>
				{
					lock(_currentChunkLockObject)
					{
						StartNewChunkIfNeeded();
					}
				};
		}

		private void CreateWorkers()
		{
			lock(_workerListSyncObj)
			{
				// Workers are created only when the list is empty: on first start, or after
				// StopWorkers has cleared it.
				if(_workersList.Count == 0)
				{
					for(int i = 0; i < _sendWorkersNo; i++)
					{
						_workersList.Add(new ChequeChunkSendWorker(_outputChunksQueue, _sendAfterFailDelay));
					}
				}
			}
		}

		public void StartWorkers()
		{
			lock(_workerListSyncObj) {
				Log.Info(this, "Starting " + _workersList.Count + " workers..");
				_workersList.ForEach(w => w.Start(false));
			}
		}

		private void StopWorkers()
		{
			lock(_workerListSyncObj) {
				Log.Info(this, "Stoping " + _workersList.Count + " workers..");
				_workersList.ForEach(w => w.StopThread(false, -1));
				_workersList.Clear();
			}
		}

		/// <summary>
		/// Workers exist only after OnThreadStart, so the Set...Action methods change nothing
		/// before the thread starts, and a restart builds new workers without them.
		/// </summary>
		public void SetChequePreSendAction(Action<ExtendedGenericChequeModel> action)
		{
			lock(_workerListSyncObj) {
				_workersList.ForEach(w => w.ChequePreSendAction = action);
			}
		}

		public void SetChequePostSendAction(Action<ExtendedGenericChequeModel> action)
		{
			lock(_workerListSyncObj) {
				_workersList.ForEach(w => w.ChequePostSendAction = action);
			}
		}

		public void Add(ExtendedGenericChequeModel cheque)
		{
			_inputChequesQueue.Add(cheque);
            // Registered before it is written to a chunk, so IsQueued reports true from the moment
            // of queueing.
            ChunkQueueContentMaintainer.RegisterCheque(cheque);
		}

		protected override void OnThreadStart()
		{			
			CreateWorkers();

			// find and add stored cheques
  
			List<ChequeChunkPersistedModel> storedChunks = PersistentChequeChunkFactory.GetAllChunksFromStorage(_storagePath);

			foreach(ChequeChunkPersistedModel c in storedChunks)
			{ 
				// Chunks already in storage go on the output queue ahead of any new chunk.
				_outputChunksQueue.Add(c);
			}

			_chequeDelayTimer.Start();
			StartNewChunkIfNeeded();
		}

		protected override void OnThreadRun()
		{
		 	try {
                ExtendedGenericChequeModel c = null;
			    // Waits at most 100 ms, so each run returns regularly even when no cheques arrive.
			    if (_inputChequesQueue.TryTake(out c, 100))
			    {
				    lock(_currentChunkLockObject)
				    {
					    _currentChunk.AddCheque(c);

					    // Rotation runs inside the same lock as AddCheque, so the timer cannot
					    // close the chunk between the add and the size check.
					    if (_currentChunk.Size >= _maxChequesPerChunk)
						    StartNewChunkIfNeeded();
				    }
			    }
            } catch(InvalidOperationException) {
			}
		}

		protected override void OnThreadStop()
		{
            Log.Info(this, "Stopping chunkedSenderThread");
		    _chequeDelayTimer.Stop();
			_inputChequesQueue.CompleteAdding();

            Log.Info(this, "Wait for input queue becomes empty");
		    // IsCompleted turns true only once adding is completed and every queued cheque has
		    // been taken; this is polled every 100 ms.
		    while (!_inputChequesQueue.IsCompleted)
		    {
		        Thread.Sleep(100);
		    }

		    // Completing the last chunk lets its writer write the remaining cheques and end.
		    if (_currentChunk != null)
				_currentChunk.ChunkComplete();

			_outputChunksQueue.CompleteAdding();		

			StopWorkers();
            Log.Info(this, "chunkedSenderThread is stoped");
		}

		public bool IsQueued(CoreNormalizedChequeModel cheque)
		{
			return ChunkQueueContentMaintainer.IsInQueue(cheque);
		}

		private void StartNewChunkIfNeeded()
		{
			// The run loop and the timer call this with the chunk lock held. An empty chunk is
			// kept rather than replaced, so idle timer ticks create no new chunks.
			if(_currentChunk == null)
			{
				_currentChunk = PersistentChequeChunkFactory.GetEmptyPersistentChunk(_storagePath);
			}
			else if(_currentChunk.Size > 0)
			{
				// do close and write actions
				ChequeChunkPersistedModel oldChunk = _currentChunk;
				// The new chunk is installed before the old one is completed, so later adds go to
				// an open chunk.
				_currentChunk = PersistentChequeChunkFactory.GetEmptyPersistentChunk(_storagePath);

				oldChunk.ChunkComplete();
				_outputChunksQueue.Add(oldChunk);
			}
		}

		public BlockingCollection<ChequeChunkPersistedModel> GetOutputQueue()
		{
			return _outputChunksQueue;
		}

	    public void SetChequeSendAction(Action<ExtendedGenericChequeModel> action)
	    {
	        lock (_workerListSyncObj)
	        {
	            _workersList.ForEach(w => w.ChequeSendAction = action);
	        }
	    }
    }

}
