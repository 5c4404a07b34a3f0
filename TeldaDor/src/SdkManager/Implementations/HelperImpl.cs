using System;
using TeldaDor.ServicePart.Cheque.Saver;
using TeldaDor.ServicePart.Utils;
using VelsaRo.SDK;

namespace TeldaDor.SdkManager.Implementations
{
    class HelperImpl : IHelper
    {
        /// <summary>
        /// Keeps a backup of the processed file when backups are enabled, otherwise deletes it; the
        /// result is that operation's success.
        /// </summary>
        public bool CompleteChequeProcessing(string path)
        {
            if (OriginalFileBackuper.SaveProcessedFileOnComplete)
            {
                return OriginalFileBackuper.BackupFile(path);
            }
            return FileUtils.SafeDeleteFile(path);
        }

        /// <summary>
        /// Whole seconds since 1970-01-01, fractional part truncated; e.g. 1970-01-01 00:01:30.9
        /// gives 90.
        /// </summary>
        public long ConvertTimestamp(DateTime dt)
        {
            return (long) (dt - Common.JavaSystem.Jan1St1970).TotalSeconds;
        }
    }
}
