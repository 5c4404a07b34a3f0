/*
 * Answers the monitor with a NOT_SUPPORTED error and does nothing else.
 */
namespace TeldaDor.ServicePart.Monitor.Responses
{
	public class UnsupportedCommandResponse : BaseMonitorResponse
	{
		public override void Execute()
		{
			Error(Errors.NOT_SUPPORTED);
		}
	}
}
