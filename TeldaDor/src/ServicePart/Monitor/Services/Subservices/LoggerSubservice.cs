using System;
using System.Collections.Generic;
using System.IO;
using TeldaDor.Common;
using TeldaDor.ServicePart.Utils;

namespace TeldaDor.ServicePart.Monitor.Services.Subservices
{
    /// <summary>
    /// подсервис архива логов приложения
    /// </summary>
    internal class LoggerSubservice
    {
        /// <summary>
        /// logs of the iiko cash server
        /// </summary>
        private static readonly string IikoLogDirectory =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "iiko", "CashServer", "Logs");

        public class MakeLogParams
        {
            public bool IncludeIiko { get; set; }
            public bool TodayOnlyLogs { get; set; }
        }

        private bool _loggingInProgress;

        /// <summary>
        /// Zips the service logs and their archive (with iiko logs if asked), only files written
        /// today when TodayOnlyLogs, and hands the archive to the monitoring.
        /// </summary>
        public void MakeLog(MakeLogParams p)
        {
            _loggingInProgress = true;
            var files = new List<ZipFileData>();
            AddLogs(files, AppPaths.LogDirectory, "", p.TodayOnlyLogs);
            AddLogs(files, Log.ArchiveDirectory, "archive/", p.TodayOnlyLogs);
            if (p.IncludeIiko)
                AddLogs(files, IikoLogDirectory, "iiko/", p.TodayOnlyLogs);
            var pathToArchive = Path.Combine(AppPaths.DataDirectory, "kkmgmlogs" + JavaSystem.CurrentTimeMillis() + ".zip");
            var zipResult = ZipHelper.CreateZip(files, pathToArchive);
            _loggingInProgress = false;
            if (zipResult)
            {
                MonitoringManager.CurrentMonitoring.SendLogReady(pathToArchive);
            }
            else
            {
                FileUtils.SafeDeleteFile(pathToArchive);
                MonitoringManager.CurrentMonitoring.SendLogFailed("Failed to create log archive");
            }
        }

        private static void AddLogs(List<ZipFileData> files, string dir, string prefix, bool todayOnly)
        {
            if (!Directory.Exists(dir)) return;
            foreach (var file in Directory.GetFiles(dir, "*.log"))
            {
                if (!todayOnly || File.GetLastWriteTime(file).Date == DateTime.Today)
                    files.Add(new ZipFileData(file, prefix + Path.GetFileName(file)));
            }
        }

        public bool LoggingInProgress
        {
            get { return _loggingInProgress; }
        }
    }
}
