using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using TeldaDor.Common;
using TeldaDor.ServicePart.Utils.Actor;

namespace TeldaDor.ServicePart.Monitor.Downloader {
	/// <summary>
	/// Downloads queued files one by one into AppPaths.DownloadDirectory and reports each result to
	/// the monitoring. A file counts as queued until its download has finished.
	/// </summary>
	public class DownloaderThreadSync : BaseActor {
		private static readonly int CmdStartDownload = CmdOffset + 1;

		private static readonly object SyncRoot = new object();

		private static volatile DownloaderThreadSync _instance;

		public static DownloaderThreadSync Instance {
			get {
				if (_instance == null)
					lock (SyncRoot) {
						if (_instance == null)
							_instance = new DownloaderThreadSync();
					}

				return _instance;
			}
		}

		private readonly LinkedList<DownloaderFileModel> _files = new LinkedList<DownloaderFileModel>();

		private DownloaderThreadSync() { }

		public void AddFile(DownloaderFileModel file) {
			lock (_files) {
				_files.AddLast(file);
			}
			SendEmptyMessage(CmdStartDownload);
		}

		public bool IsFileInDownloadQueue(string url) {
			lock (_files) {
				return _files.Any(f => f.Url == url);
			}
		}

		private void Download() {
			while (true) {
				DownloaderFileModel file;
				lock (_files) {
					if (_files.Count == 0) return;
					file = _files.First.Value;
				}
				DownloaderResultModel result;
				try {
					Directory.CreateDirectory(AppPaths.DownloadDirectory);
					var path = Path.Combine(AppPaths.DownloadDirectory, Path.GetFileName(new Uri(file.Url).AbsolutePath));
					using (var client = new WebClient()) {
						client.DownloadFile(file.Url, path);
					}
					Log.Info(this, "Downloaded " + file.Url + " to " + path);
					result = new DownloaderResultModel(true, file, path);
				} catch (Exception e) {
					Log.Error(this, "Download of " + file.Url + " failed: " + e.Message);
					result = new DownloaderResultModel(false, file, e.Message);
				}
				lock (_files) {
					_files.RemoveFirst();
				}
				MonitoringManager.CurrentMonitoring.ReportDownloadedResult(result);
			}
		}

		protected override void OnStart() { }

		protected override void OnStop() { }

		protected override void OnMessage(Message msg) {
			if (msg.What == CmdStartDownload) {
				Download();
			}
		}
	}
}
