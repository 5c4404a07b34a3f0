/*
 * Handles a remote restart command. When the core allows it, the app restarts itself directly.
 * Otherwise a running watcher process is required, and the "watcher" parameter chooses between
 * exiting with a code for the watcher and restarting in-process.
 */
using System.Collections.Generic;
using TeldaDor.Common;
using TeldaDor.ServicePart.Utils;

namespace TeldaDor.ServicePart.Monitor.Responses
{
	/// <summary>
	/// Команда дистанционного перезапуска сервиса
	/// </summary>
	public class RestartResponse : BaseMonitorResponse
	{
		public override void Execute()
		{
			if (!InterfaceManager.Core.AllowRestartWithoutWatcher())
			{
				var byWatcher = false;
				if (Parameters.ContainsKey("watcher"))
				{
					var watcherValue = Parameters["watcher"];
					if (watcherValue is bool)
					{
						byWatcher = (bool)watcherValue;
					}
					else if (watcherValue is string)
					{
						// Only the exact strings "1" and "true" count, so "True" or "yes" give
						// false.
						byWatcher = "1".Equals((string)watcherValue) || "true".Equals((string)watcherValue);
					}
					else if (watcherValue is int)
					{
						byWatcher = (int)watcherValue == 1;
					}
					else if (watcherValue is long)
					{
						byWatcher = (long)watcherValue == 1L;
					}
					else
					{
						// Any other value type, such as a double, is rejected before the watcher
						// check runs.
						Error(Errors.INVALID_PARAMS);
						return;
					}
				}
				// This check is reached even without a "watcher" parameter, so a missing watcher
				// blocks both restart modes.
				if (SystemOperations.Instance.FindWatcherProcess() == null)
				{
					Error(Errors.WATCHER_NOT_RUNNING);
				}
				else if (byWatcher)
				{
					Success(new Dictionary<string, object> { { "restarting", "ok" } });
					System.Environment.Exit(708);
				}
				else
				{
					Success(new Dictionary<string, object> { { "restarting", "ok" } });
					Restarter.RestartApp("Restart command");
				}
			}
			else
			{
				Success(new Dictionary<string, object> { { "restarting", "ok" } });
				Restarter.RestartApp("Restart command");
			}
		}
	}
}
