using System.Collections.Generic;
using TeldaDor.Common.Credentials;
using TeldaDor.ServicePart.Models;

namespace TeldaDor.ServicePart.Monitor.Requests {
	/// <summary>
	/// Carries a service event (delayed cheque, cheque send error) to the server.
	/// </summary>
	public class EventCommand : BaseCommand {
		private readonly SuiteEventParams _event;

		public EventCommand(CredentialsModel credentials, SuiteEventParams suiteEvent) : base(credentials) {
			_event = suiteEvent;
		}

		protected override string Method {
			get { return "event"; }
		}

		protected override Dictionary<string, object> CreateParams() {
			return new Dictionary<string, object> {{"name", _event.Name}, {"params", _event.Params}};
		}
	}
}
