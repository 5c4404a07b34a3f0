// STAND-IN device plug-in for local runs: registers its settings, a file-reading interactor for the
// configured kkm type and the "devicestatus" monitoring command.
using VelsaRo.SDK;

namespace VelsaRo.Plugin.FileDevice
{
	public class FileDevicePlugin : IGiftomanPlugin
	{
		public PluginContext Context { get; set; }

		public bool Start()
		{
			Context.Registration.RegisterConfig<FileDeviceSettings>();
			// A damaged settings file gives null; the core then refuses the interactor and logs it.
			var settings = (FileDeviceSettings)Context.Registration.GetConfig<FileDeviceSettings>() ?? new FileDeviceSettings();
			Context.Registration.RegisterInteractor<FileDeviceInteractor>(settings.KkmType);
			Context.Registration.RegisterMonitoringCommand<DeviceStatusCommand>("devicestatus");
			return true;
		}
	}
}
