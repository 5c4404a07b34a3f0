/*
 * Hands out managers for two LiteDB databases, config and descriptor, stored in one work directory
 * that a single Init call fixes. All state is static and guarded by one lock. Each database may
 * have at most one live manager: a new one is created only when none exists or the previous one
 * has been disposed, so a caller must dispose its manager before asking again.
 */
using System;
using System.IO;
using LiteDB;

namespace TeldaDor.SdkManager.Mi
{
    public static class DbInstanceFactory
    {
        static object _lockObject = new object();

        private static DbInstanceManager _configInstanceManager;
        private static DbInstanceManager _descriptorInstanceManager;
        private static string _workDirectory;

        public static void Init(string workDirectory)
        {
            lock (_lockObject)
            {
                // Init works only once: a second call throws even with the same directory, and a
                // missing or null directory is rejected before anything is stored.
                if (_workDirectory != null)
                    throw new InvalidOperationException("DBFactory already initialized");
                if (!Directory.Exists(workDirectory))
                    throw new ArgumentException("DB Directory must exist");
                _workDirectory = workDirectory;
            }
        }

        public static DbInstanceManager GetConfigDbManager()
        {
            lock (_lockObject)
            {
                if (string.IsNullOrEmpty(_workDirectory))
                    throw new InvalidOperationException("You have to call Init() first!");
                // For example, the first call returns a manager and a second call throws. After
                // that manager's Dispose has run, a fresh manager over the same file is created.
                if (_configInstanceManager == null || _configInstanceManager.IsDisposed())
                {
                    _configInstanceManager = new DbInstanceManager(_workDirectory, "config");
                    return _configInstanceManager;
                }
                else
                    throw new InvalidOperationException("Non disposed instance of configDb exists, dispose first!");
            }
        }

        public static DbInstanceManager GetDescriptorDbManager()
        {
            lock (_lockObject)
            {
                if (string.IsNullOrEmpty(_workDirectory))
                    throw new InvalidOperationException("You have to call Init() first!");
                if (_descriptorInstanceManager == null || _descriptorInstanceManager.IsDisposed())
                {
                    _descriptorInstanceManager = new DbInstanceManager(_workDirectory, "descriptor");
                    return _descriptorInstanceManager;
                }
                else
                    throw new InvalidOperationException("Non disposed instance of descriptorDb exists, dispose first!");
            }
        }
    }
}
