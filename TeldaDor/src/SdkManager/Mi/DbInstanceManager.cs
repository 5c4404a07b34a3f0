/*
 * Owns one LiteDatabase, either file-backed or in memory, and records whether it has been disposed
 * so that DbInstanceFactory can decide when a replacement may be created.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LiteDB;

namespace TeldaDor.SdkManager.Mi
{
    public class DbInstanceManager : IDisposable
    {
        public const string DbExt = "ldb";
        public const string MemPath = "!memdb";

        private bool _disposed;

        public LiteDatabase Db { get; private set; }

        public DbInstanceManager(string path, string name)
        {
            _disposed = false;
            
            // Any path starting with this marker gives a fresh, empty database held in memory; the
            // name is ignored and nothing is written to disk.
            if (path.StartsWith(MemPath))
            {
                // In-memory DB
                Db = new LiteDatabase(new MemoryStream());
            }
            else
            {
                Directory.CreateDirectory(path);
                // For example, path data with name config gives data/config.ldb. CreateDirectory
                // does nothing if the folder already exists.
                string dbFilename = Path.Combine(path, name + "." + DbExt);
                Db = new LiteDatabase(dbFilename);
            }
        }

        public bool IsDisposed()
        {
            return _disposed;
        }

        public void Dispose()
        {
            if (Db != null)
                Db.Dispose();
            _disposed = true;
        }
    }
}
