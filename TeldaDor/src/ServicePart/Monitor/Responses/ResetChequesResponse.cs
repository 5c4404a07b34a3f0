/*
 * Monitor command that resets stored cheque data through the shared OtherDataModel instance and
 * replies with a "reseted" result.
 */
using System.Collections.Generic;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;

namespace TeldaDor.ServicePart.Monitor.Responses
{
	public class ResetChequesResponse : BaseMonitorResponse
	{
		public override void Execute()
		{
			OtherDataModel.Instance.ResetCheques();
			Success(new Dictionary<string, object> { { "result", "reseted" } });
		}
    }
}
