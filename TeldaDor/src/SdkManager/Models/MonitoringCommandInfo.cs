/*
 * Holds the type of a plugin monitoring command and builds a fresh instance of it for each
 * request, wrapped in a SafeMonitoringCommandExecutor.
 */
using System;
using System.Collections.Generic;
using TeldaDor.SdkManager.SafeExecutors;
using VelsaRo.SDK;
using VelsaRo.SDK.Monitoring;

namespace TeldaDor.SdkManager.Models
{
	class MonitoringCommandInfo
	{
		private readonly Type _type;
		private readonly AppDomain _domain;
		readonly ILog _logger;

		public MonitoringCommandInfo(Type type, AppDomain domain, ILog logger)
		{
			_type = type;
			_domain = domain;
			_logger = logger;
		}

		public SafeMonitoringCommandExecutor CreateCommandSafe(object id, Dictionary<string, object> outMap)
		{
			// Any failure while creating or configuring the command returns null, the same result
			// PluginManager gives for an unknown command.
			try
			{
				IMonitoringCommand mc = (IMonitoringCommand)_domain.CreateInstanceFromAndUnwrap(_type.Assembly.ManifestModule.FullyQualifiedName, _type.FullName);
				var exec = new SafeMonitoringCommandExecutor(mc, _logger);
				exec.Configure(id, outMap);
				return exec;
			}
			catch (Exception)
			{
				return null;
			}

		}
	}
}
