using System.Collections.Generic;
using System.IO;
using TeldaDor.Common;
using TeldaDor.ServicePart.Cheque.Saver;
using TeldaDor.ServicePart.Utils;

namespace TeldaDor.ServicePart.Monitor.Services.Subservices
{
    /// <summary>
    /// подсервис архива хранилища чеков
    /// </summary>
    internal class StoreSubservice
    {
        private bool _archivingInProgress;

        /// <summary>
        /// Zips the cheque store (only today's folder when todayOnly) and hands the archive to the
        /// monitoring.
        /// </summary>
        public void ArchiveStore(bool todayOnly)
        {
            _archivingInProgress = true;
            var dir = todayOnly ? ChequeSaverCommon.GetChequesDirName() : AppPaths.ChequeStoreDirectory;
            if (!Directory.Exists(dir))
            {
                _archivingInProgress = false;
                MonitoringManager.CurrentMonitoring.SendStoreFailed("Store directory not found: " + dir);
                return;
            }
            var pathToArchive = Path.Combine(AppPaths.DataDirectory, "kkmgmstore" + JavaSystem.CurrentTimeMillis() + ".zip");
            var zipResult = ZipHelper.CreateZip(new List<string> { dir }, pathToArchive);
            _archivingInProgress = false;
            if (zipResult)
            {
                MonitoringManager.CurrentMonitoring.SendStoreReady(pathToArchive);
            }
            else
            {
                FileUtils.SafeDeleteFile(pathToArchive);
                MonitoringManager.CurrentMonitoring.SendStoreFailed("Failed to create store archive");
            }
        }

        public bool ArchivingInProgress
        {
            get { return _archivingInProgress; }
        }
    }
}
