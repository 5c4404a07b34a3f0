using System.Collections.Generic;
using System.IO;
using TeldaDor.Common;
using TeldaDor.ServicePart.Monitor.Uploader;
using TeldaDor.ServicePart.Utils;

namespace TeldaDor.ServicePart.Monitor.Services.Subservices
{
    /// <summary>
    /// класс записи логов событий JS
    /// </summary>
    internal class JsEventLogSubservice
    {
        /// <summary>
        /// The archive is kept in the data folder while the source log is in the log folder.
        /// </summary>
        private static readonly string ARCHIVE_FILE_NAME = "kkmgmjseventlog.zip";
        /// <summary>
        /// true, когда процедура архивирования JS лога запущена (на случай если монитор запрашивает создание архива много раз)
        /// </summary>
        private bool _loggingInProgress;


        /// <summary>
        /// создание архива событий JS
        /// </summary>
        public void MakeLog()
        {
            // Every exit path below must reset this flag, or the progress check stays true
            // forever.
            _loggingInProgress = true;
            var logDir = AppPaths.LogDirectory;
            Directory.CreateDirectory(logDir);
            var pathToArchive = Path.Combine(AppPaths.DataDirectory, ARCHIVE_FILE_NAME);
            //проверяем существование архива логов JS
            var logFile = Path.Combine(AppPaths.LogDirectory, Log.LOG_FILE_NAME_JSEVENTS);
            if (!File.Exists(logFile)) //если файл не существует, то просто выходим из метода
            {
                _loggingInProgress = false;
                return;
            }
            //запись ZIP-архива
            if (UploaderThreadSync.Instance.IsFileInUploadQueue(pathToArchive))
            {
                _loggingInProgress = false;
                return; //если файл в очереди не создаем новый архив
            }
            // The timestamp suffix keeps the names unique when several appends go into the same
            // archive.
            var filenameInArchive = Path.GetFileNameWithoutExtension(logFile) + JavaSystem.CurrentTimeMillis() + ".log";
            if (File.Exists(pathToArchive))
            {
                //если архив уже есть, то добавляем в него
                var filesToArchive = new List<ZipFileData> { new ZipFileData(logFile, filenameInArchive) };
                var appendResult = ZipHelper.AppendToZip(filesToArchive, pathToArchive);
                if (!appendResult)
                {
                    _loggingInProgress = false;
                    // A failed append may leave the archive corrupt, so it is deleted; the log
                    // file is kept for the next attempt.
                    FileUtils.SafeDeleteFile(pathToArchive);
                    return;
                }
            }
            else
            {
                var filesToArchive = new List<ZipFileData> { new ZipFileData(logFile, filenameInArchive) };
                var zipResult = ZipHelper.CreateZip(filesToArchive, pathToArchive);
                if (!zipResult)
                {
                    _loggingInProgress = false;
                    FileUtils.SafeDeleteFile(pathToArchive);
                    return;
                }
            }
            //очистка текущего файла логов
            FileUtils.SafeDeleteFile(logFile);
            _loggingInProgress = false;
            //отправка архива в очередь загрузки
            MonitoringManager.CurrentMonitoring.SendJsEventLogReady(pathToArchive);
        }

        /// <summary>
        /// удаление архива с логами JS
        /// </summary>
        public void DeleteArchiveFile()
        {
            var path = Path.Combine(AppPaths.DataDirectory, ARCHIVE_FILE_NAME);
            FileUtils.SafeDeleteFile(path);
        }

        /// <summary>
        /// true, когда процедура архивирования JS лога запущена (на случай если монитор запрашивает создание архива много раз)
        /// </summary>
        public bool LoggingInProgress
        {
            get { return _loggingInProgress; }
        }
    }
}
