/*
 * Creates empty chunks backed by uniquely named files and rebuilds chunks from the files found in
 * storage. Each new chunk gets a ChequeChunkWriter; the writer's hooks on the chunk and its
 * running task keep it alive without a stored reference. Loading reads each matching file whole,
 * registers every cheque with ChunkQueueContentMaintainer and returns the chunks already
 * completed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TeldaDor.Common;
using TeldaDor.ServicePart.Models.Cheque;
using TeldaDor.ServicePart.Utils;
using ProtoBuf;

namespace TeldaDor.ServicePart.Cheque.ChunkedSender
{
    public static class PersistentChequeChunkFactory
    {
        /// <summary>
        /// Counts the chunks created in this process and makes names unique within the same
        /// millisecond.
        /// </summary>
        private static ulong _chunksCreated;
        private const string ChunkFileExt = ".chqp";

        public static ChequeChunkPersistedModel GetEmptyPersistentChunk(string storagePath)
        {
            var chunk = new ChequeChunkPersistedModel(Path.Combine(storagePath, GenerateChunkFileName()));
            new ChequeChunkWriter(chunk);

            // Incremented after the name is built, so the first chunk's name ends with 0.
            _chunksCreated++;
            Log.Info("ChunkFactory", "New chunk has been created, total " + _chunksCreated);
            return chunk;
        }

        private static long GetTimeMilliSeconds()
        {
            TimeSpan t = DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (long)Math.Round(t.TotalMilliseconds);
        }

        private static string GenerateChunkFileName()
        {
            // The counter is appended as digits, not added: 1234 ms and count 5 give "12345.chqp".
            return GetTimeMilliSeconds() + _chunksCreated.ToString() + ChunkFileExt;
        }

        public static List<ChequeChunkPersistedModel> GetAllChunksFromStorage(string storagePath)
        {
            var chunks = new List<ChequeChunkPersistedModel>();

            DirectoryInfo d = new DirectoryInfo(storagePath);
            // The extension match is case-sensitive, so files ending ".CHQP" are skipped.
            List<FileInfo> files = d.GetFiles().Where(f => f.Extension.Equals(ChunkFileExt)).ToList();
            if (files.Any())
            {
                Log.Info("ChunkFactory", files.Count + " chunks found in " + storagePath);

                foreach (FileInfo f in files)
                {
                    // An IOException leaves the file in place for a later load. A ProtoException
                    // means the content can't be parsed, so the file is deleted and any error from
                    // the delete is ignored. Other exceptions are not caught here.
                    try
                    {
                        // Loaded chunks are built directly rather than through
                        // GetEmptyPersistentChunk, so no writer is attached to them.
                        ChequeChunkPersistedModel c = new ChequeChunkPersistedModel(f.FullName);
                        List<ExtendedGenericChequeModel> cheques = FormatUtils.DeserializePrefixedProtobuf<ExtendedGenericChequeModel>(File.ReadAllBytes(f.FullName));

                        foreach(ExtendedGenericChequeModel cm in cheques)
                        {
                            c.AddCheque(cm);
                            ChunkQueueContentMaintainer.RegisterCheque(cm);
                        }

                        c.ChunkComplete();

                        chunks.Add(c);
                    }
                    catch (IOException e)
                    {
                        // soft error, no problem, ignore
                        Log.Info("ChunkFactory", "IOException while process chuck " + f.Name + ", ignore " + e.Message);
                    }
                    catch (ProtoException e)
                    {
                        // hard error, chunk is som bad, it is better to delete it
                        Log.Info("ChunkFactory", "Looks like chuck " + f.Name + " is corrupted " + e.Message + " try to delete");
                        try
                        {
                            File.Delete(f.FullName);
                        }
                        catch (Exception)
                        {
                            //ignore exception
                        }
                    }
                }
            }
            else
            {
                Log.Info("ChunkFactory", "No chunck files found in " + storagePath);
            }

            return chunks;
        }
    }
}
