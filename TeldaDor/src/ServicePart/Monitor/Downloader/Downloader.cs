using System;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.ServicePart.Utils;

namespace TeldaDor.ServicePart.Monitor.Downloader {
	/// <summary>
	/// Carries only the source URL of a file queued for download.
	/// </summary>
	public class DownloaderFileModel {
		public String Url { get; private set; }

		public DownloaderFileModel(String url) {
			Url = url;
		}
	}

	public class DownloaderResultModel {
		public bool Success { get; private set; }
		public DownloaderFileModel FileInfo { get; private set; }
		/// <summary>
		/// On failure, the monitor casts this to String and sends it as the failure reason.
		/// </summary>
		public Object Addition { get; private set; }

		public DownloaderResultModel(bool success, DownloaderFileModel fileInfo, Object addition) {
			Success = success;
			FileInfo = fileInfo;
			Addition = addition;
		}
	}
}
