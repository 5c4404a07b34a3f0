using System.Collections.Generic;

namespace VelsaRo.SDK.Monitoring
{
	/// <summary>
	/// A command a plug-in adds to the monitoring; the result goes back to the server.
	/// </summary>
	public interface IMonitoringCommand
	{
		Dictionary<string, object> Execute();
	}
}
