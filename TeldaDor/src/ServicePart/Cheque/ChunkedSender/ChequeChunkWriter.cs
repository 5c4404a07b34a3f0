/*
 * Writes the cheques added to a chunk into that chunk's file on a background task. The constructor
 * hooks the chunk's callbacks: adding a cheque enqueues it and the task appends it to the file.
 * Completing the chunk lets the task finish once the queue is empty. Unpersisting throws away
 * cheques not yet written.
 */
using TeldaDor.Common;
using TeldaDor.ServicePart.Models.Cheque;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using TeldaDor.ServicePart.Utils;

namespace TeldaDor.ServicePart.Cheque.ChunkedSender
{
    public class ChequeChunkWriter
    {
        private readonly ChequeChunkPersistedModel _chunk;
        private readonly BlockingCollection<ExtendedGenericChequeModel> _chequesToWrite;

        public ChequeChunkWriter(ChequeChunkPersistedModel chunk)
        {
            _chunk = chunk;
            // Callbacks are assigned, not added, so a second writer built for the same chunk
            // replaces this one's hooks.
            _chunk.OnChequeAdded = Write; // subscribe to cheque add event
            _chunk.OnChunkComplete = ChunkComplete; // subscribe to Complete event
            _chunk.OnUnpersist = Unpersist; // subscribe to Unpersist event
            _chequesToWrite = new BlockingCollection<ExtendedGenericChequeModel>();

            // async process here
            Task.Factory.StartNew(() => {
                // The file lock is held for the task's whole life, until the chunk is completed
                // and its queue drained, so other code locking the same object waits for every
                // pending write.
                lock (_chunk.GetFileLockObject())
                {                 	
                    while (!_chequesToWrite.IsCompleted)
                    {
				        ExtendedGenericChequeModel c = null;
                        try {
                           // Take throws InvalidOperationException when adding is completed while
                           // it waits; c then stays null and the loop re-checks IsCompleted.
                           c = _chequesToWrite.Take();
                        } catch(InvalidOperationException) {
					    }
                        if(c != null) {
 						   try
						    {
							    // open file 
							    using (var f = new FileStream(_chunk.ChunkFileName, FileMode.Append))
							    {
								    // convert cheque to protobuf bytes
								    var buff = FormatUtils.SerializePrefixedProtobuf(c);
								    f.Write(buff, 0, buff.Length);
							    }
						    }
						    catch (IOException e)
						    {
							    // A failed write loses only this cheque; the loop goes on with the
							    // next one.
							    Log.Error(this, "Exeption while adding cheque " + c.Id + " to chunk " + e.Message);
						    }
					    }                      
				    }
                }
            });
        }

        private void Write(ExtendedGenericChequeModel cheque)
        {
            _chequesToWrite.Add(cheque);
        }

        private void ChunkComplete()
        {
            _chequesToWrite.CompleteAdding();
        }

        private void Unpersist()
        {
            int chequesDrained = 0;
            ExtendedGenericChequeModel c;
            while(_chequesToWrite.TryTake(out c)) {
                chequesDrained++;
            }

            if(chequesDrained != 0)
                Log.Info(this, chequesDrained + " cheques have been drained from queue");
        }
    }
}
