/*
 * Lets one plugin register its interactors, monitoring commands and config type in the shared
 * PluginManager tables. It remembers which interactor types it registered so that a damaged config
 * can withdraw them. Once a damaged config has been seen, it refuses new interactors.
 */
using System;
using System.Collections.Generic;
using TeldaDor.SdkManager.Models;
using VelsaRo.SDK;
using VelsaRo.SDK.Interactor;
using VelsaRo.SDK.Monitoring;

namespace TeldaDor.SdkManager.Implementations
{
	class RegistrationServiceImpl : IRegistrationService
	{
		readonly AppDomain _appDomain;
		readonly ILog _logger;
		readonly string _pluginClassName;
		readonly List<int> _interactorsList = new List<int>();
		/// <summary>
		/// Must be set before RegisterInteractor is called, because it is passed into each
		/// InteractorInfo. PluginLoader.CreateNewContext sets it right after building the context.
		/// </summary>
		public PluginContext Context;
		bool _configDamaged;

		public RegistrationServiceImpl(AppDomain domain, ILog logger, string pluginClassName)
		{
			_appDomain = domain;
			_logger = logger;
			_pluginClassName = pluginClassName;
		}

		public void RegisterInteractor<T>(int type) where T : IBaseKkmInteractor
		{
			if (_configDamaged)
			{
				_logger.Info("ConfigError", "Interactor " + type + " won't be registered - damaged config");
				return;
			}
			PluginManager.RegisterInteractor(type, new InteractorInfo(typeof(T), _appDomain, _logger, _pluginClassName, Context), typeof(T).Name, _logger);
			_interactorsList.Add(type);
		}

		public void RegisterMonitoringCommand<T>(string command) where T : IMonitoringCommand
		{
			PluginManager.RegisterMonitoringCommand(command, new MonitoringCommandInfo(typeof(T), _appDomain, _logger), typeof(T).FullName, _logger);
		}

		/// <summary>
		/// Order matters. Interactors registered before a damaged config are unregistered here, and
		/// those registered afterwards are refused through the flag. Monitoring commands are not
		/// affected.
		/// </summary>
		public void RegisterConfig<T>() where T : IPluginConfig
		{
			var info = new PluginConfigInfo(typeof (T), _appDomain, _logger);
			PluginManager.RegisterPluginConfig(typeof (T), info, _logger);
			if (info.GetState() == PluginConfigInfo.ConfigState.Damaged)
			{
				_configDamaged = true;
				if (_interactorsList.Count > 0)
				{
					PluginManager.UnregisterInteractors(_interactorsList);
					_logger.Info("ConfigError", "Interactors " + string.Join(",", _interactorsList) + " unregistered");
				}
			}
		}

		public IPluginConfig GetConfig<T>() where T : IPluginConfig
		{
			return PluginManager.GetPluginConfig(typeof (T));
		}
	}
}
