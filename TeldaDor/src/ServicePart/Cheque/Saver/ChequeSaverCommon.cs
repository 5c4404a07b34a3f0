using System.IO;
using TeldaDor.Common;
using System;

namespace TeldaDor.ServicePart.Cheque.Saver
{
	internal static class ChequeSaverCommon
	{
		private static String TAG = "ChequeSaverCommon";

		public static readonly String STOREDIR = AppPaths.ChequeStoreDirectory;
		public static readonly String DIRNAME_TEMPLATE = "yyyy-MM-dd";

		// return todays directory name
		public static String GetChequesDirName()
		{
			return Path.Combine(STOREDIR, DateTime.Now.ToString(DIRNAME_TEMPLATE));
		}

		/// <summary>
		/// Returns false only when the folder is missing and cannot be created; the caller then
		/// skips the save.
		/// </summary>
		public static bool CheckChequesDir(String chequeDir)
		{
			// ok is everything is fine
			if(Directory.Exists(chequeDir))
			{
				return true;
			}

			// not ok, try to create directory
			Log.Info(TAG, "Directory " + chequeDir + " not exists, let's create it");

			// try to make a directory
			try
			{
				Directory.CreateDirectory(chequeDir);
				return true;
			}
			catch(Exception e)
			{
                Log.Fatal(TAG, "Directory creation failed (" + e.Message + ", store abort!");
				return false;
			}
		}
	}
}
