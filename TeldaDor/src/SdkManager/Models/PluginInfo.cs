/*
 * Immutable record of one loaded plugin: the file it came from, its name and file version, the
 * plugin instance and its logger.
 */
using System.Diagnostics;
using System.IO;
using VelsaRo.SDK;

namespace TeldaDor.SdkManager.Models
{
	class PluginInfo
	{
		private readonly string _filePath;
		private readonly string _name;
		private readonly FileVersionInfo _fileVersion;
		private readonly IGiftomanPlugin _plugin;
		private readonly ILog _logger;

		public PluginInfo(string filePath, IGiftomanPlugin plugin, ILog logger)
		{
			_filePath = filePath;
			_name = Path.GetFileNameWithoutExtension(_filePath);
			// The version is read from the file once, at construction, so the file must exist at
			// that point.
			_fileVersion = FileVersionInfo.GetVersionInfo(_filePath);
			_plugin = plugin;
			_logger = logger;
		}

		public string FilePath
		{
			get
			{
				return _filePath;
			}
		}
		

		public FileVersionInfo Version
		{
			get
			{
				return _fileVersion;
			}
		}
		public string Name
		{
			get
			{
				return _name;
			}
		}

		public IGiftomanPlugin Plugin
		{
			get
			{
				return _plugin;
			}
		}

		public ILog Logger
		{
			get
			{
				return _logger;
			}
		}

		public override string ToString()
		{
			return Name + " (" + Version.FileVersion + ")";
		}
	}
}
