/*
 * Adapts an SDK monitoring command to the monitor response flow. Execute runs the command and
 * reports either success with its result map or an INTERNAL_ERROR carrying the exception message.
 * Both reports go through the callback set on the base response, and are dropped if none was set.
 */
using System;
using System.Collections.Generic;
using TeldaDor.ServicePart.Monitor;
using TeldaDor.ServicePart.Monitor.Responses;
using VelsaRo.SDK;
using VelsaRo.SDK.Monitoring;

namespace TeldaDor.SdkManager.SafeExecutors
{
    /// <summary>
    /// MonitoringCommand safe execution wrapper
    /// </summary>
    class SafeMonitoringCommandExecutor : BaseMonitorResponse
    {
        private readonly IMonitoringCommand _command;
        private readonly ILog _logger;
        
        public SafeMonitoringCommandExecutor(IMonitoringCommand command, ILog logger)
        {
            _command = command;
            _logger = logger;
        }

        public override void Execute()
        {
            Dictionary<string, object> result;
            try
            {
                result = _command.Execute();
            }
            catch (Exception e)
            {
                _logger.ErrorFormat("PluginExecutor", "Failed to execute MonitoringCommand.Execute: {0}", e.Message);
                Error(Errors.INTERNAL_ERROR, e.Message);
                // Returning here skips the success path, so each Execute sends at most one
                // response.
                return;
            }
            // A null result is answered as an empty result.
            Success(result ?? new Dictionary<string, object>());
        }
    }

}
