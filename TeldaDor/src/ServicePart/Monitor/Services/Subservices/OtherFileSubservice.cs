using System.Collections.Generic;
using System.IO;
using TeldaDor.Common;
using TeldaDor.ServicePart.Utils;

namespace TeldaDor.ServicePart.Monitor.Services.Subservices
{
    /// <summary>
    /// подсервис отправки других файлов: файл уходит как есть, папка - архивом
    /// </summary>
    internal class OtherFileSubservice
    {
        private bool _prepareInProgress;

        /// <summary>
        /// A file is handed to the monitoring as it is (and kept); a folder is zipped first and
        /// the archive is deleted after the upload.
        /// </summary>
        public void PrepareFile(string path)
        {
            _prepareInProgress = true;
            if (File.Exists(path))
            {
                _prepareInProgress = false;
                MonitoringManager.CurrentMonitoring.SendOtherFileReady(path, false);
                return;
            }
            if (!Directory.Exists(path))
            {
                _prepareInProgress = false;
                MonitoringManager.CurrentMonitoring.SendOtherFileFailed("File not found: " + path);
                return;
            }
            var pathToArchive = Path.Combine(AppPaths.DataDirectory, "kkmgmother" + JavaSystem.CurrentTimeMillis() + ".zip");
            var zipResult = ZipHelper.CreateZip(new List<string> { path }, pathToArchive);
            _prepareInProgress = false;
            if (zipResult)
            {
                MonitoringManager.CurrentMonitoring.SendOtherFileReady(pathToArchive, true);
            }
            else
            {
                FileUtils.SafeDeleteFile(pathToArchive);
                MonitoringManager.CurrentMonitoring.SendOtherFileFailed("Failed to archive " + path);
            }
        }

        public bool PrepareInProgress
        {
            get { return _prepareInProgress; }
        }
    }
}
