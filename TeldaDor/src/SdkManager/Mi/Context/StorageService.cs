/*
 * Gives one plugin instance its own data folder at dataDirectory/plugindata/shortName.id. The
 * folder is created lazily: every read of ExtensionDataPath first makes sure both the shared and
 * the instance folders exist, and delete removes the instance folder as a whole.
 */
using System.IO;

namespace TeldaDor.SdkManager.Mi.Context
{
	public class StorageService
		: VelsaRo.SDK.Mi.Context.IStorage
	{
		private string _instanceDataDir;
		private string _pluginDataDir;

		public StorageService(string dataDirectory, string shortName, int id)
		{
			_pluginDataDir = Path.Combine(dataDirectory, "plugindata");
			_instanceDataDir = Path.Combine(_pluginDataDir, shortName + "." + id);
		}

		/// <summary>
		/// Removes only this instance's folder and leaves the shared plugindata folder in place.
		/// </summary>
		public void delete()
		{
			if (Directory.Exists(_instanceDataDir))
			{
				DeleteDirectory(_instanceDataDir);
			}
		}

		public void ensureExists()
		{
			if (!Directory.Exists(_pluginDataDir))
			{
				TeldaDor.Common.Log.Info(this, "Directory " + _pluginDataDir + " does not exist, creating");
				Directory.CreateDirectory(_pluginDataDir);
			}

			if (!Directory.Exists(_instanceDataDir))
			{
				TeldaDor.Common.Log.Info(this, "Directory " + _instanceDataDir + " does not exist, creating");
				Directory.CreateDirectory(_instanceDataDir);
			}
		}

		public string ExtensionDataPath
		{
			get
			{
				ensureExists();
				return _instanceDataDir;
			}
		}


		private void DeleteDirectory(string targetDir)
		{
			string[] files = Directory.GetFiles(targetDir);
			string[] dirs = Directory.GetDirectories(targetDir);

			foreach (string file in files)
			{
				// Attributes are reset first so that a read-only file does not make File.Delete
				// fail.
				File.SetAttributes(file, FileAttributes.Normal);
				File.Delete(file);
			}

			foreach (string dir in dirs)
			{
				DeleteDirectory(dir);
			}

			// All files and subfolders are already gone at this point, so a non-recursive delete
			// is enough.
			Directory.Delete(targetDir, false);
		}

	}
}
