using System;
using System.Collections.Concurrent;
using System.Linq;
using IniParser;
using IniParser.Model;
using TeldaDor.ServicePart;

namespace TeldaDor.Common.Configuration
{
	/// <summary>
	/// [kkm] section in settings.ini
	/// </summary>
	public class KkmDataModel
	{
		/// <summary>
		/// Type of data to get from
		/// </summary>
		public int Type { get; private set; }

		/// <summary>
		/// Path of data
		/// </summary>
		public string Path { get; private set; }

		/// <summary>
		/// URL of GM API to connect
		/// </summary>
		public string ApiUrl { get; private set; }

		/// <summary>
		/// URL for monitoring server
		/// </summary>
		public string MonitorUrl { get; private set; }

		/// <summary>
		/// Serial number of kkm
		/// </summary>
		private string Device { get; set; }

		/// <summary>
		/// Type of KKM terminal
		/// </summary>
		public string TerminalType { get; private set; }

		/// <summary>
		/// Disable logging
		/// </summary>
		public bool LogDisabled { get; private set; }

		/// <summary>
		/// Enable scheduler
		/// true/false affects overrides
		/// auto use managed overrides
		/// </summary>
		public string AutoScheduler { get; private set; }

		/// <summary>
		/// Force convert server timestamp to local
		/// </summary>
		public OverrideBoolean LocalTsConvert { get; private set; }

		public int ChequeFileSaveTime { get; private set; }

		/// <summary>
		/// Delay between file reads (in ms)
		/// </summary>
		public int FileReadDelay { get; private set; }

		/// <summary>
		/// Disable creating new store on server
		/// </summary>
		public bool StoreDisabled { get; private set; }

		/// <summary>
		/// Override HTTP(s) port
		/// </summary>
		public int Port80 { get; private set; }

		/// <summary>
		/// Override HTTPS port
		/// </summary>
		public int Port443 { get; private set; }

		/// <summary>
		/// Ignore cheques with no FP or other parameters from server
		/// </summary>
		public bool IgnoreNotBindedCheques { get; private set; }

		/// <summary>
		/// Enables time correction
		/// </summary>
		public bool TimeCorrection { get; private set; }

		private static readonly int DefaultHttpPort = 80;
		private static readonly int DefaultHttpsPort = 443;

		public static int TypeOurXmlChequeReader = 21;
		public static readonly int TypeComPortMon = 5;

		/// <summary>
		/// Returns ":port", or an empty string when the port for the active scheme is the default (80 for HTTP,
		/// 443 for HTTPS), so callers can omit it. Reads the static Config.KkmData rather than this
		/// instance.
		/// </summary>
		public string CurrentPort
		{
			get
			{
				if (Config.ServiceCredentials.IsUseHttps)
				{
					if (Config.KkmData.Port443 != DefaultHttpsPort)
					{
						return ":" + Convert.ToString(Config.KkmData.Port443);
					}
				}
				else
				{
					if (Config.KkmData.Port80 != DefaultHttpPort)
					{
						return ":" + Convert.ToString(Config.KkmData.Port80);
					}
				}

				return "";
			}
		}

		private KkmDataModel(KeyDataCollection inikkm)
		{
			// int.Parse throws if "type" is missing or not a number, so the whole section fails to
			// load; there is no default here.
			Type = int.Parse(inikkm["type"]);
			Path = inikkm["path"];
			Device = inikkm["device"];
			TerminalType = inikkm["terminal_type"];
			// The monitor URL default is built from ApiUrl, so ApiUrl must be assigned first.
			ApiUrl = inikkm.ContainsKey("api_url") ? inikkm["api_url"] : "api.loyalty.example";
			MonitorUrl = inikkm.ContainsKey("monitor_url")
				? inikkm["monitor_url"]
				: ApiUrl + "/monit/sockets/socket.io/";
			LogDisabled = GetBooleanValue(inikkm, "log_disabled", false);
			// Kept as a raw string (true/false/auto), not parsed as a boolean; null when the key
			// is absent.
			AutoScheduler = inikkm["autoscheduler"];

			// localtsconvert
			LocalTsConvert = new OverrideBoolean
			{
				IsSet = false,
				Value = false
			};

			// Stays IsSet=false when the key is empty or is not "true"/"false"; a bad value is
			// dropped without logging.
			var ltsc = inikkm["localtsconvert"];
			if (!string.IsNullOrEmpty(ltsc))
			{
				try
				{
					LocalTsConvert = new OverrideBoolean
					{
						IsSet = true,
						Value = Boolean.Parse(ltsc)
					};
				}
				catch (Exception)
				{
					// ignored
				}
			}

			ChequeFileSaveTime = GetIntValue(inikkm, "chequefilesavetime", 5000);
			FileReadDelay = GetIntValue(inikkm, "filereaddelay", 500);
			StoreDisabled = GetBooleanValue(inikkm, "store_disabled", false);
			Port80 = GetIntValue(inikkm, "port80", DefaultHttpPort);
			Port443 = GetIntValue(inikkm, "port443", DefaultHttpsPort);
			IgnoreNotBindedCheques = GetBooleanValue(inikkm, "notbinded_cheques_ignore", false);
			TimeCorrection = GetBooleanValue(inikkm, "time_correction", true);
		}

		/// <summary>
		/// Accepts "1"/"0" as well as "true"/"false" in any case. A missing key gives the default,
		/// but an unparseable value gives true, not the default.
		/// </summary>
		private static bool GetBooleanValue(KeyDataCollection ini, string valuename, bool defaultValue)
		{
			var result = defaultValue;
			var value = ini[valuename];
			if (value != null)
			{
				value = value.Trim();
				if ("1".Equals(value))
				{
					result = true;
				}
				else if ("0".Equals(value))
				{
					result = false;
				}
				else
				{
					var succeeded = Boolean.TryParse(value, out result);
					if (!succeeded)
					{
						Log.Error("CONFERR", "Invalid boolean for " + valuename + ", value: " + value);
						result = true;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// A missing or unparseable value gives the default. A parse failure is logged, and the
		/// default is restored because TryParse has already set result to 0.
		/// </summary>
		private static int GetIntValue(KeyDataCollection ini, string valuename, int defaultValue)
		{
			var result = defaultValue;
			var value = ini[valuename];
			if (value != null)
			{
				value = value.Trim();
				var succeeded = Int32.TryParse(value, out result);
				if (!succeeded)
				{
					Log.Error("CONFERR", "Invalid int for " + valuename + ", value: " + value);
					result = defaultValue;
				}
			}

			return result;
		}

		/// <summary>
		/// Load 
		/// </summary>
		public static KkmDataModel Load(KeyDataCollection inikkm)
		{
			return new KkmDataModel(inikkm);
		}

		/// <summary>
		/// Save
		/// </summary>
		 public void Save(FileIniDataParser parser, IniData data, string file)
		{
			if (!data.Sections.ContainsSection("kkm"))
			{
				data.Sections.AddSection("kkm");
			}

			data["kkm"]["device"] = Device;

			parser.WriteFile(file, data, Config.Encoding);
		}
	}
}
