using System;
using System.Collections.Generic;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.Common.Credentials;
using TeldaDor.ServicePart.Utils;

namespace TeldaDor.ServicePart.Monitor.Requests {
	/// <summary>
	/// Sent once per connection: who this terminal is and what it runs on.
	/// </summary>
	public class InitCommand : BaseCommand {
		public InitCommand(CredentialsModel credentials) : base(credentials) { }

		protected override string Method {
			get { return "init"; }
		}

		protected override Dictionary<string, object> CreateParams() {
			var system = SystemOperations.Instance;
			List<string> ips = null;
			try {
				ips = system.GetNetworkIPs();
			} catch (Exception e) {
				Log.Error(this, "Failed to get IPs: " + e.Message);
			}
			return new Dictionary<string, object> {
				{"deviceid", Config.DeviceGuid},
				{"posid", Credentials.PosId},
				{"credset", Credentials.Set},
				{"credstatus", (int) Credentials.CredentialsStatus},
				{"version", VersionControl.GetAppVersion()},
				{"kkmtype", Config.KkmData.Type},
				{"os", system.GetOsVersion()},
				{"device", system.GetDeviceName()},
				{"user", SystemOperations.GetUserName()},
				{"elevation", system.GetElevationStatus().ToString()},
				{"ips", ips},
				{"plugins", SdkManager.PluginManager.PluginInfos},
				{"desktop", InterfaceManager.Core.GetCompleteDesktopSize()}
			};
		}
	}
}
