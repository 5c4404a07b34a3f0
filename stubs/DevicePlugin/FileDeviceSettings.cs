// STAND-IN device plug-in for local runs: its settings, stored by the core as
// data/plugin.FileDevice.FileDeviceSettings.xml.
using VelsaRo.SDK;

namespace VelsaRo.Plugin.FileDevice
{
	public class FileDeviceSettings : IPluginConfig
	{
		/// <summary>
		/// The [kkm] type this interactor serves; 5 is the type a newly written config has.
		/// </summary>
		public int KkmType { get; set; } = 5;

		/// <summary>
		/// Milliseconds between two looks into the watch path.
		/// </summary>
		public int PollInterval { get; set; } = 1000;
	}
}
