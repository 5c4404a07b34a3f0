using System.Collections.Generic;
using TeldaDor.ServicePart.Monitor;

namespace TeldaDor.ServicePart.Models
{
	/// <summary>
	/// A service event for the monitoring server: a name and its parameters.
	/// </summary>
	public class SuiteEventParams
	{
		public string Name { get; private set; }
		public Dictionary<string, object> Params { get; private set; }

		private SuiteEventParams(string name, Dictionary<string, object> parameters)
		{
			Name = name;
			Params = parameters;
		}

		public static void SendEvent(SuiteEventParams parameters)
		{
			MonitoringManager.CurrentMonitoring.SendEvent(parameters);
		}

		/// <summary>
		/// Cheques were sent only on attempt tryCount.
		/// </summary>
		public static SuiteEventParams CreateDelayedChequeEvent(int tryCount)
		{
			return new SuiteEventParams("delayedcheque", new Dictionary<string, object> { { "trycount", tryCount } });
		}

		public static SuiteEventParams CreateChequeSendErrorEvent(int code, string query, string url)
		{
			return new SuiteEventParams("chequesenderror",
				new Dictionary<string, object> { { "code", code }, { "query", query }, { "url", url } });
		}
	}
}
