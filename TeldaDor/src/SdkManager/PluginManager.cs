/*
 * Static registry of loaded plugins and of the interactors, monitoring commands and config types
 * they register. Init loads the plugins, creates the empty tables and then starts each plugin, so
 * plugins can register from their Start methods. Every other member expects Init to have run.
 * Lookups return null for unknown keys, and a second registration under an existing key is logged
 * and ignored, so the first one wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldaDor.Common;
using TeldaDor.ServicePart.Interactions.KKM;
using TeldaDor.ServicePart.Monitor.Responses;
using TeldaDor.SdkManager.Models;
using VelsaRo.SDK;

namespace TeldaDor.SdkManager
{
	class PluginManager
	{
		private static List<PluginInfo> _plugins;
		static Dictionary<int, ISafeInstanceCreator> _interactors;
		static Dictionary<string, MonitoringCommandInfo> _monitoringCommands;
		static Dictionary<string, PluginConfigInfo> _pluginConfigs;

		public static void Init(string dir)
		{
			var plugins = new List<PluginInfo>();
			// The application's plugins directory is tried first. The dir argument is searched
			// only when that directory yields no plugins at all, never in addition to it.
			plugins.AddRange(PluginLoader.LoadPlugins(AppPaths.PluginsDirectory) ?? new List<PluginInfo>());

			if (plugins.Count == 0)
				plugins.AddRange(PluginLoader.LoadPlugins(dir) ?? new List<PluginInfo>());

			_plugins = plugins;
			// Calling Init again replaces these tables and discards all earlier registrations.
			_interactors = new Dictionary<int, ISafeInstanceCreator>();
			_monitoringCommands = new Dictionary<string, MonitoringCommandInfo>();
			_pluginConfigs = new Dictionary<string, PluginConfigInfo>();

			StartPlugins();
		}


		private static void StartPlugins()
		{
			// A plugin that throws or returns false from Start is logged and skipped, and the loop
			// goes on. It stays in _plugins, so PluginInfos still lists it.
			foreach (var plugin in _plugins)
			{
				plugin.Logger.InfoFormat("PluginExecutor", "Starting plugin: {0}", plugin.Name);
				bool start;
				try
				{
					start = plugin.Plugin.Start();
				}
				catch (Exception e)
				{
					plugin.Logger.ErrorFormat("PluginExecutor", "Plugin failed to start because of {1}", plugin.Name, e.Message);
					continue;
				}
				if (!start)
				{
					plugin.Logger.ErrorFormat("PluginExecutor", "Plugin not started");
					continue;
				}
				plugin.Logger.InfoFormat("PluginExecutor", "Plugin started", plugin.Name);
			}
		}

		public static void RegisterInteractor(int type, ISafeInstanceCreator info, string implName, ILog logger)
		{
			if (_interactors.ContainsKey(type))
			{
				logger.ErrorFormat("PluginExecutor", "Interactor with same type ({0}) already registered", type);
				return;
			}
			_interactors.Add(type, info);
			logger.InfoFormat("PluginExecutor", "Registered interactor: " + implName);
		}

		/// <summary>
		/// Gives an empty list before Init, and otherwise one "Name (FileVersion)" entry per loaded
		/// plugin.
		/// </summary>
		public static List<string> PluginInfos
		{
			get
			{
				if (_plugins == null)
					return new List<string>();

				List<string> res = new List<string>(_plugins.Count);
				res.AddRange(_plugins.Select(p => p.ToString()));
				return res;
			}
		}

		public static IBaseSuiteInteractor FindAndCreateInteractor(int type)
		{
			if (_interactors.ContainsKey(type))
			{
				return _interactors[type].CreateInteractorSafe();
			}

			return null;
		}

		public static BaseMonitorResponse FindMonitoringCommand(string method, object id, Dictionary<string, object> outMap)
		{
			if (_monitoringCommands.ContainsKey(method))
			{
				return _monitoringCommands[method].CreateCommandSafe(id, outMap);
			}

			return null;
		}

		public static void RegisterMonitoringCommand(string command, MonitoringCommandInfo implementation, string implName, ILog logger)
		{
			if (_monitoringCommands.ContainsKey(command))
			{
				logger.ErrorFormat("PluginExecutor", "Monitoring command with same name ({0}) already registered", command);
				return;
			}
			_monitoringCommands.Add(command, implementation);
			logger.InfoFormat("PluginExecutor", "Registered new monitoring command {0}, implementation: {1}", command, implName);
		}

		/// <summary>
		/// Configs are keyed by the type's full name, so two types with the same full name from
		/// different assemblies share one entry.
		/// </summary>
		public static void RegisterPluginConfig(Type t, PluginConfigInfo info, ILog logger)
		{
			if (_pluginConfigs.ContainsKey(t.FullName))
			{
				logger.ErrorFormat("PluginExecutor", "Config with same type ({0}) already registered", t.FullName);
				return;
			}

			_pluginConfigs.Add(t.FullName, info);
			logger.InfoFormat("PluginExecutor", "Registered new config type: " + t.FullName);
		}

		public static IPluginConfig GetPluginConfig(Type type)
		{
			var key = type.FullName;
			if (_pluginConfigs.ContainsKey(key))
				return _pluginConfigs[key].GetConfig();

			return null;
		}

		/// <summary>
		/// Types not present in the table are ignored.
		/// </summary>
		public static void UnregisterInteractors(List<int> interactorsList)
		{
			foreach (var type in interactorsList)
			{
				if (_interactors.ContainsKey(type))
					_interactors.Remove(type);
			}
		}
	}
}
