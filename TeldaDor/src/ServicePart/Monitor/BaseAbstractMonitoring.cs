using System;
using System.Collections.Generic;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.Common.Credentials;
using TeldaDor.ServicePart.JsonRpc;
using TeldaDor.ServicePart.Models;
using TeldaDor.ServicePart.Monitor.Downloader;
using TeldaDor.ServicePart.Monitor.Responses;
using TeldaDor.ServicePart.Monitor.StackTracer;
using TeldaDor.ServicePart.Monitor.Uploader;
using TeldaDor.ServicePart.Utils.Actor;
using Newtonsoft.Json;

namespace TeldaDor.ServicePart.Monitor {
	/// <summary>
	/// Monitoring client base: turns server requests into response objects and runs them, and
	/// passes reports from other threads (files ready, uploads, tests, events) to the On* hooks
	/// through the message loop.
	/// </summary>
	public abstract class BaseAbstractMonitoring : BaseActor, IResponseCallback {
		protected static readonly int CmdReconnect = CmdOffset + 1;
		private static readonly int CmdCall = CmdOffset + 2;
		protected static readonly int CmdMonitoringOffset = CmdOffset + 100;

		protected CredentialsModel _credentials;

		protected BaseAbstractMonitoring() {
			_credentials = Config.ServiceCredentials;
		}

		public bool CanRun() {
			return Config.Monitor.IsEnabled;
		}

		/// <summary>
		/// Runs a JSON-RPC request from the server; its response goes back through SendResult or
		/// SendError. Answers from the server to our own commands are only logged.
		/// </summary>
		public bool ParseRequest(string str) {
			if (BaseMonitorResponse.IsResultOrError(str)) {
				Log.Info(this, "Monitor answer: " + str);
				return true;
			}
			JsonRpcRequest request;
			try {
				request = JsonConvert.DeserializeObject<JsonRpcRequest>(str);
			} catch (Exception e) {
				Log.Error(this, "Bad monitor request: " + e.Message);
				return false;
			}
			if (request == null || string.IsNullOrEmpty(request.Method)) return false;
			Log.Info(this, "Monitor request " + request.Method + ", id " + request.Id);
			var parameters = request.Param ?? new Dictionary<string, object>();
			try {
				var response = CreateResponse(request.Method, request.Id, parameters);
				response.Configure(request.Id, parameters);
				response.SetResponseCallback(this);
				response.Execute();
			} catch (Exception e) {
				Log.Error(this, "Monitor request " + request.Method + " failed: " + e);
				SendError(request.Id, Errors.INTERNAL_ERROR, ExceptionMessageBuilder.Build(e));
			}
			return true;
		}

		private static BaseMonitorResponse CreateResponse(string method, object id, Dictionary<string, object> parameters) {
			switch (method) {
				case "reconfigure": return new ReconfigureResponse();
				case "restart": return new RestartResponse();
				case "resetcheques": return new ResetChequesResponse();
				case "runtest": return new RunTestResponse();
				case "loadfile": return new LoadFileResponse();
				case "update": return new UpdateResponse();
				case "applog":
				case "store":
				case "jseventlog":
				case "resendcheques":
				case "otherfile": return new StorageJobResponse(method);
			}
			return SdkManager.PluginManager.FindMonitoringCommand(method, id, parameters) ?? new UnsupportedCommandResponse();
		}

		private void Post(Action action) {
			SendMessage(new Message(CmdCall, action));
		}

		protected override void OnMessage(Message msg) {
			if (msg.What == CmdReconnect) {
				// Credentials or their status changed: later status reports carry the new state.
				_credentials = Config.ServiceCredentials;
				Log.Info(this, "Credentials status now " + _credentials.CredentialsStatus);
			} else if (msg.What == CmdCall) {
				((Action) msg.Obj)();
			}
		}

		public void SendReconnect() {
			SendEmptyMessage(CmdReconnect);
		}

		public void SendTestResults(Dictionary<string, object> result) {
			Post(() => OnTestResultReceived(result));
		}

		public void SendEvent(SuiteEventParams parameters) {
			Post(() => OnEventReady(parameters));
		}

		public void SendJsEventLogReady(string file) {
			Post(() => OnJsLogReady(file));
		}

		public void SendLogReady(string file) {
			Post(() => OnLogReady(file));
		}

		public void SendLogFailed(string reason) {
			Post(() => OnLogFailed(reason));
		}

		public void SendStoreReady(string file) {
			Post(() => OnStoreReady(file));
		}

		public void SendStoreFailed(string reason) {
			Post(() => OnStoreFailed(reason));
		}

		public void SendOtherFileReady(string path, bool remove) {
			Post(() => OnOtherFileReady(path, remove));
		}

		public void SendOtherFileFailed(string reason) {
			Post(() => OnOtherFileFailed(reason));
		}

		public void ReportUploadedResult(UploadResultModel result) {
			Post(() => OnUploadedResult(result));
		}

		public void ReportDownloadedResult(DownloaderResultModel result) {
			Post(() => OnDownloadedResult(result));
		}

		public abstract void SendError(object id, int code, object data);

		public abstract void SendResult(object id, Dictionary<string, object> result);

		protected abstract void OnChequeReady(string file);
		protected abstract void OnChequeFailed(string reason);
		protected abstract void OnLogReady(string file);
		protected abstract void OnLogFailed(string reason);
		protected abstract void OnPhotoReady(string file);
		protected abstract void OnPhotoFailed(string reason);
		protected abstract void OnStoreReady(string file);
		protected abstract void OnStoreFailed(string reason);
		protected abstract void OnJsLogReady(string file);
		protected abstract void OnTestResultReceived(Dictionary<string, object> result);
		protected abstract void OnEventReady(SuiteEventParams parameters);
		protected abstract void OnUploadedResult(UploadResultModel result);
		protected abstract void OnDownloadedResult(DownloaderResultModel result);
		protected abstract void OnOtherFileReady(string path, bool remove);
		protected abstract void OnOtherFileFailed(string reason);
	}
}
