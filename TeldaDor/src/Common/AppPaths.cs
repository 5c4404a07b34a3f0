/*
 * Resolves every file and directory location the application uses, each computed once when the
 * class is first touched. The data root is a "data" folder beside the executable if that folder
 * exists, otherwise a suite folder under the roaming application-data folder. Almost every other
 * path is built under that root, while plugins sit under the executable directory. Nothing here
 * creates directories or files; callers get plain path strings.
 */
using System;
using System.IO;

namespace TeldaDor.Common
{
    public static class AppPaths
    {
        static string SuiteDirName = "KKMSuite";
        static string DataFolderName = "data";

        public static readonly string DataDirInUserProfile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), SuiteDirName);
        static readonly string DataDirInApp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataFolderName);

        /// <summary>
        /// Runs once during type initialization, so creating or removing the local "data" folder
        /// later has no effect until restart. Example: base directory C:\App\ with C:\App\data
        /// present yields C:\App\data; without it, the roaming path is used.
        /// </summary>
        static string CalcDataDir()
        {
            string dataDirInApp = DataDirInApp;

            if (Directory.Exists(dataDirInApp))
                return dataDirInApp;

            return DataDirInUserProfile;
        }

        static string CalcAppDir()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Static fields initialize in textual order, so this must stay below the two fields it
        /// reads; moved above them they would still be null and Path.Combine would throw during
        /// type initialization.
        /// </summary>
        public static readonly string DataDirectory = CalcDataDir();
        public static readonly string AppDirectory= CalcAppDir();
        
        /// <summary>
        /// Credentials share the data root, so GetCredentialsModelPath("credentials.ini") resolves
        /// to that file directly inside DataDirectory.
        /// </summary>
        static readonly string CredentialsDirectory = DataDirectory;

        public static string GetCredentialsModelPath(string fileName)
        {
            return Path.Combine(CredentialsDirectory, fileName);
        }

        public static readonly string LogDirectory = Path.Combine(DataDirectory, "logs");
        public static readonly string DownloadDirectory = Path.Combine(DataDirectory, "download");
        
        public static readonly string ChequeCacheFileOld = Path.Combine(DataDirectory, "cheques_send_new.dat");
        public static readonly string ChequeCacheFileNew = Path.Combine(DataDirectory, "cheques_send.proto");
        
        public static readonly string PriceCacheFileOld = Path.Combine(DataDirectory, "prices_send.dat");
        public static readonly string PriceCacheFileNew = Path.Combine(DataDirectory, "prices_send.proto");

        public static readonly string ChequeDumpDirectory = Path.Combine(DataDirectory, "cheque_dumps");
        public static readonly string ChequeStoreDirectory = Path.Combine(DataDirectory, "store");
        
        public static readonly string ConfigFile = Path.Combine(DataDirectory, "config_service.ini");
        public static readonly string OtherDataFile = Path.Combine(DataDirectory, "other_data.ini");
        public static readonly string OtherDataBackupFile = Path.Combine(DataDirectory, "other_data.bak");
        public static readonly string ModeDevFile = Path.Combine(DataDirectory, "dev.version");
        public static readonly string ModeDemoFile = Path.Combine(DataDirectory, "demo.version");

        public static readonly string PluginsDirectory = Path.Combine(AppDirectory, "plugins");

        /// <summary>
        /// The extension is expected without a leading dot, since one is added: "xml" gives
        /// "&lt;temp&gt;\&lt;guid&gt;.xml", while ".xml" gives a double dot. Only a name is
        /// produced; no file is created.
        /// </summary>
        public static string GetTempFilePath(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "." + extension);
        }
    }
}
