using System;
using System.Collections.Generic;
using System.Linq;
using TeldaDor.ServicePart.Monitor.Services;
using Newtonsoft.Json.Linq;

namespace TeldaDor.ServicePart.Monitor.Responses
{
	/// <summary>
	/// Starts a file job of StorageService (applog, store, jseventlog, resendcheques, otherfile).
	/// Success only means the job was queued; the file goes to the uploader when it is ready.
	/// </summary>
	public class StorageJobResponse : BaseMonitorResponse
	{
		private readonly string _method;

		public StorageJobResponse(string method)
		{
			_method = method;
		}

		public override void Execute()
		{
			bool todayOnly, iiko;
			try
			{
				todayOnly = GetBool("todayonly");
				iiko = GetBool("iiko");
			}
			catch (InvalidOperationException)
			{
				Error(Errors.INVALID_PARAMS);
				return;
			}
			if ("applog".Equals(_method))
			{
				if (StorageService.IsAppLoggingInProgress()) { Error(Errors.OPERATION_IN_PROGRESS); return; }
				StorageService.MakeAppLog(todayOnly, iiko);
			}
			else if ("store".Equals(_method))
			{
				if (StorageService.IsStoreArchivingInProgress()) { Error(Errors.OPERATION_IN_PROGRESS); return; }
				StorageService.ArchiveStore(todayOnly);
			}
			else if ("jseventlog".Equals(_method))
			{
				if (StorageService.IsJsLoggingInProgress()) { Error(Errors.OPERATION_IN_PROGRESS); return; }
				StorageService.MakeJsLog();
			}
			else if ("resendcheques".Equals(_method))
			{
				var files = Parameters.ContainsKey("files") ? Parameters["files"] as JArray : null;
				if (files == null || files.Count == 0) { Error(Errors.INVALID_PARAMS); return; }
				if (StorageService.IsResendInProgress()) { Error(Errors.OPERATION_IN_PROGRESS); return; }
				StorageService.ResendCheques(files.Select(f => FixSugar((string) f)).ToList());
			}
			else
			{
				var path = CheckParameters("path");
				if (path == null) return;
				if (StorageService.IsOtherFileInProgress()) { Error(Errors.OPERATION_IN_PROGRESS); return; }
				StorageService.SendOtherFile(FixSugar(path));
			}
			Success(new Dictionary<string, object> { { "result", "started" } });
		}

		private bool GetBool(string key)
		{
			return Parameters.ContainsKey(key) && ProcessBool(Parameters[key]);
		}
	}
}
