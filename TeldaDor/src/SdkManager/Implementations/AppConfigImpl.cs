/*
 * Supplies a plugin's folders and one config flag, reading the shared Config.KkmData settings and
 * AppPaths locations. Both paths are worked out on first read and cached in fields, so later
 * config changes are not seen by the same instance.
 */
using System;
using System.IO;
using VelsaRo.SDK;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;

namespace TeldaDor.SdkManager.Implementations
{
	class AppConfigImpl : IAppConfig
	{
		private string _watchPath;
		private string _dataDir;
		readonly string _pluginName;

		public AppConfigImpl(string pluginName)
		{
			_pluginName = pluginName;
			// The "VelsaRo.Plugin." prefix is removed once; for "VelsaRo.Plugin.Foo" the
			// data folder is named "Foo".
			int indexOfPrefix = _pluginName.IndexOf("VelsaRo.Plugin.", StringComparison.InvariantCulture);
			if (indexOfPrefix != -1)
				_pluginName = pluginName.Remove(indexOfPrefix, "VelsaRo.Plugin.".Length);

		}

		/// <summary>
		/// Defaults to the Exchange folder under the user-profile data directory, and a non-empty
		/// configured path replaces it. Unlike DataDir, no folder is created here.
		/// </summary>
		public string WatchPath
		{
			get
			{
				if (_watchPath == null)
				{
					_watchPath = Path.Combine(AppPaths.DataDirInUserProfile, "Exchange");
					if (!String.IsNullOrEmpty(Config.KkmData.Path)) {
						_watchPath= Config.KkmData.Path; 
					}
				}
				return _watchPath;
			}
		}

		public string DataDir
		{
			get
			{
				// The shared plugindata folder and the per-plugin subfolder are both created on
				// first read, so callers always get an existing directory.
				if (_dataDir == null)
				{
					_dataDir = Path.Combine(AppPaths.DataDirectory, "plugindata");
					if (!Directory.Exists(_dataDir))
						Directory.CreateDirectory(_dataDir);

					_dataDir = Path.Combine(_dataDir, _pluginName);

					if (!Directory.Exists(_dataDir))
						Directory.CreateDirectory(_dataDir);
				}
				return _dataDir;
			}
		}

		public LocatTsConvertValue GlobalLocatTsConvert
		{
			// Not cached: an unset flag maps to Unknown, and true or false maps to Enabled or
			// Disabled.
			get
			{
				if (!Config.KkmData.LocalTsConvert.IsSet)
					return LocatTsConvertValue.Unknown;

				return Config.KkmData.LocalTsConvert.Value ? LocatTsConvertValue.Enabled : LocatTsConvertValue.Disabled;
			}
		}
	}
}
