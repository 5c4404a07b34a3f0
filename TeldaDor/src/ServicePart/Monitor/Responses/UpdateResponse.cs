using System.Collections.Generic;
using System.IO;
using TeldaDor.Common;
using TeldaDor.ServicePart.Utils;

namespace TeldaDor.ServicePart.Monitor.Responses
{
	//команда на обновление
	public class UpdateResponse : BaseMonitorResponse
	{
		/// <summary>
		/// When update.vbs is present, the script does the update; otherwise the process exits and
		/// the watcher runs it.
		/// </summary>
		public override void Execute()
		{
			var dir = AppPaths.AppDirectory;
			const string script = "update.vbs";
			var scriptFullPath = Path.Combine(dir, script);
			//если есть скрипт, то запускаем его
			if (File.Exists(scriptFullPath))
			{
				var cmd = "cscript \"" + scriptFullPath + "\"";
				SystemOperations.Instance.ExecuteCmd(cmd);
				Success(new Dictionary<string, object> { { "result", "script" }});
			}
			else//если скрипта нет, то рушимся, и даем знать вотчеру, чтобы запустил обновление
			{
				// Without a watcher the process stays alive, because nothing would restart it.
				if (SystemOperations.Instance.FindWatcherProcess() == null)
				{
					Error(Errors.WATCHER_NOT_RUNNING);
				}
				else
				{
					Log.Info(this, "Update command received, shutting down!");
					Success(new Dictionary<string, object> { { "result", "watcher" } });
					// The queues are stopped before the exit so they end before the process does;
					// exit code 707 is what the watcher receives.
					Service.StopQueues();
                    System.Environment.Exit(707);
				}
			}
		}
	}
}
