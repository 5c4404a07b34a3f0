using System;
using System.Collections.Generic;
using System.Timers;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.ServicePart.Models;
using TeldaDor.ServicePart.Monitor.Downloader;
using TeldaDor.ServicePart.Monitor.Requests;
using TeldaDor.ServicePart.Monitor.Responses;
using TeldaDor.ServicePart.Monitor.Services;
using TeldaDor.ServicePart.Monitor.TinySio;
using TeldaDor.ServicePart.Monitor.Uploader;
using TeldaDor.ServicePart.Utils.Actor;
using Newtonsoft.Json.Linq;
using Timer = System.Timers.Timer;

namespace TeldaDor.ServicePart.Monitor {
	/// <summary>
	/// Monitoring client that talks to the server through a SioController. All socket writes go
	/// through the message loop as CmdWriteJson, so the controller is only touched from OnMessage.
	/// </summary>
	public class MonitoringTinySio : BaseAbstractMonitoring {
		/// <summary>
		/// Command ids start above CmdMonitoringOffset so they don't collide with the base class's
		/// own ids, such as CmdReconnect.
		/// </summary>
		private static readonly int CmdConnect = CmdMonitoringOffset + 1;
		private static readonly int CmdStatus = CmdMonitoringOffset + 2;
		private static readonly int CmdWriteJson = CmdMonitoringOffset + 3;

		private readonly SioController _controller;

		private readonly Timer _statusTimer;

		public MonitoringTinySio(bool forceHttp, String baseUrl) {
			BaseCommand.DisableEncryption();
			BaseMonitorResponse.DisableEncryption();

			_statusTimer = new Timer();
			// The timer fires on a pool thread, so it only posts CmdStatus. The status report is
			// built and sent later from the message loop.
			_statusTimer.Elapsed += (Object sender, ElapsedEventArgs e) => {
				SendEmptyMessage(CmdStatus);
			};
			// The interval is in milliseconds, so a ping time of 30 seconds gives 30000.
			_statusTimer.Interval = Constants.MonitorConnectionPingTimeSeconds*1000;

			var requestUri =
				new Uri((forceHttp ? "http://" : "https://") + Config.KkmData.MonitorUrl);

			_controller = new SioController(requestUri, packet => {
				try {
					// Each packet is expected to be a JSON array whose element at index 1 holds
					// the request string. A missing or non-string element throws and is logged by
					// the catch below.
					var array = JArray.Parse(packet.StringData);
					if (!ParseRequest((String) array[1])) {
						Log.Error(this, "Failed to parse request from monitor");
					}
				} catch (Exception ex) {
					Log.Error(this, "Exception during packet parsing - " + ex.Message + " : " + packet.StringData);
				}
			}, () => {
				// This runs when the controller connects, so the init handshake goes out ahead of
				// any status report sent on that connection.
				SendJsonMessage(new InitCommand(_credentials).Create());
			});
		}

		protected override void OnStart() {
			SendEmptyMessage(CmdConnect);
		}

		protected override void OnStop() {
			_statusTimer.Stop();
			_controller.Stop();
		}

		private void SendJsonMessage(byte[] bytes) {
			SendMessage(new Message(CmdWriteJson, bytes));
		}

		/// <summary>
		/// Runs on the message loop. A message sent while disconnected is logged and dropped, not
		/// queued for later.
		/// </summary>
		private void SendJsonMessageImpl(byte[] bytes) {
			if(_controller.Connected()) {
				_controller.Write(new Packet(PacketType.Message, bytes));
			} else {
				Log.Debug(this, "Can't send Jsonmessage - monitoring is not connected");
			}
		}

		protected override void OnMessage(Message msg) {
			// The base handler runs first, so base-level commands are still processed before the
			// ones below.
			base.OnMessage(msg);

			if(msg.What == CmdConnect) {
				_controller.Start();
				// The status timer only starts after the controller, so pings begin once a
				// connection has been started.
				_statusTimer.Start();
			} else if(msg.What == CmdReconnect) {
			} else if(msg.What == CmdStatus) {
				SendJsonMessage(new StatusCommand(_credentials).Create());
			} else if(msg.What == CmdWriteJson) {
				// This relies on Obj holding the byte array that SendJsonMessage packed.
				SendJsonMessageImpl((byte[]) msg.Obj);
			}
		}

		public override void SendError(Object id, int code, Object data) {
			SendJsonMessage(BaseMonitorResponse.GenerateError(_credentials, id, code, data));
		}

		public override void SendResult(Object id, Dictionary<String, Object> result) {
			SendJsonMessage(BaseMonitorResponse.GenerateResult(_credentials, id, result));
		}

		protected override void OnChequeReady(String file) {
			Log.Info(this, "Monitor cheque ready: " + file);
			UploaderThreadSync.Instance.AddFile(
				new UploadFileModel(file, UploadFileModel.UploadType.Cheque, true));
		}

		protected override void OnChequeFailed(String reason) {
			SendJsonMessage(new OperationFailedCommand(_credentials, "cheque", reason).Create());
		}

		protected override void OnLogReady(String file) {
			Log.Info(this, "Monitor log ready: " + file);
			UploaderThreadSync.Instance.AddFile(
				new UploadFileModel(file, UploadFileModel.UploadType.Log, true));
		}

		protected override void OnLogFailed(String reason) {
			SendJsonMessage(new OperationFailedCommand(_credentials, "log", reason).Create());
		}

		protected override void OnPhotoReady(String file) {
			Log.Info(this, "Monitor debug ready: ");
			UploaderThreadSync.Instance.AddFile(
				new UploadFileModel(file, UploadFileModel.UploadType.Photo, true));
		}

		protected override void OnPhotoFailed(String reason) {
			SendJsonMessage(new OperationFailedCommand(_credentials, "debug", reason).Create());
		}

		protected override void OnStoreReady(String file) {
			Log.Info(this, "Monitor store ready: " + file);
			UploaderThreadSync.Instance.AddFile(
				new UploadFileModel(file, UploadFileModel.UploadType.Store, true));
		}

		protected override void OnStoreFailed(String reason) {
			SendJsonMessage(new OperationFailedCommand(_credentials, "store", reason).Create());
		}

		protected override void OnJsLogReady(string file) {
			Log.Info(this, "JS event log ready: " + file);
			// Unlike the other uploads, this passes false, so the archive stays in place. It is
			// deleted in OnUploadedResult only after the upload succeeds.
			UploaderThreadSync.Instance.AddFile(new UploadFileModel(file,
				UploadFileModel.UploadType.JsEventLog, false));
		}

		protected override void OnTestResultReceived(Dictionary<String, Object> result) {
			SendJsonMessage(new TestFinishedCommand(_credentials, result).Create());
		}

		protected override void OnEventReady(SuiteEventParams parameters) {
			SendJsonMessage(new EventCommand(_credentials, parameters).Create());
		}

		protected override void OnUploadedResult(UploadResultModel result) {
			// Event-log failures are only logged locally and are not reported to the server as
			// operation failures.
			if (result.FileInfo.IsEventLog) {
				// It's event logs
				// So handle result
				if (result.Success) {
					StorageService.DeleteJsLogArchiveFile();
				} else {
					Log.Error(this, "Event log upload failed: " + (String) result.Addition);
				}
			} else {
				if (!result.Success) {
					// Addition is cast to String, so any other type there throws.
					SendJsonMessage(new OperationFailedCommand(_credentials, "upload",
						(String) result.Addition).Create());
				}
			}
		}

		protected override void OnDownloadedResult(DownloaderResultModel result) {
			if (!result.Success) {
				SendJsonMessage(new OperationFailedCommand(_credentials, "download",
					(String) result.Addition).Create());
			}
		}

		protected override void OnOtherFileReady(String path, bool remove) {
			Log.Info(this, "Other file ready: " + path);
			UploaderThreadSync.Instance.AddFile(
				new UploadFileModel(path, UploadFileModel.UploadType.OtherFile, remove));
		}

		protected override void OnOtherFileFailed(String reason) {
			SendJsonMessage(new OperationFailedCommand(_credentials, "otherfile", reason).Create());
		}
	}
}
