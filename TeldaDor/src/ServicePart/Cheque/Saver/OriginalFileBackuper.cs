/*
 * Moves processed files into the ofiles subdirectory of the cheque store, which ChequeSaver's
 * cleanup keeps, and can delete that directory.
 */
using System.IO;
using TeldaDor.Common;
using TeldaDor.ServicePart.Utils;
using System;

namespace TeldaDor.ServicePart.Cheque.Saver
{
	internal static class OriginalFileBackuper
	{
		public static readonly String OriginalFilesDirname = "ofiles";

		// directories path
		public static readonly String BackupsDir = Path.Combine(ChequeSaverCommon.STOREDIR, OriginalFilesDirname);

		// config
		public static bool SaveProcessedFileOnComplete = false;

		public static void DeleteBackupsDir()
		{
			if(Directory.Exists(BackupsDir))
			{
				FileUtils.DeleteDirectory(BackupsDir);
			}
		}

		/// <summary>
		/// If the name is already taken, a timestamp is appended after the extension. Returns false
		/// and logs when the move fails.
		/// </summary>
		public static bool BackupFile(String path)
		{
			Directory.CreateDirectory(BackupsDir);

			// get filename
			String name = Path.GetFileName(path);

			// check existense
			if(File.Exists(Path.Combine(BackupsDir, name)))
				name += DateTime.Now.ToString("_yMdHms");

			// try to move
			try
			{
				File.Move(path, Path.Combine(BackupsDir, name));
				return true;
			}
			catch(Exception e)
			{
                Log.Error("FileUtils", "MoveFile exception: " + e.Message);
				return false;
			}
		}
	}
}
