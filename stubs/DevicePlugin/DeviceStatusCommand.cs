// STAND-IN device plug-in for local runs: the "devicestatus" monitoring command, reporting the
// interactor's watch path, state and file counters.
using System.Collections.Generic;
using VelsaRo.SDK.Monitoring;

namespace VelsaRo.Plugin.FileDevice
{
	public class DeviceStatusCommand : IMonitoringCommand
	{
		public Dictionary<string, object> Execute()
		{
			return new Dictionary<string, object>
			{
				{ "watch_path", FileDeviceInteractor.CurrentWatchPath },
				{ "working", FileDeviceInteractor.Running },
				{ "processed", FileDeviceInteractor.Processed },
				{ "failed", FileDeviceInteractor.Failed },
				{ "pending", FileDeviceInteractor.PendingFiles().Count }
			};
		}
	}
}
