using System.Collections.Generic;
using TeldaDor.Common.Credentials;

namespace TeldaDor.ServicePart.Monitor.Requests {
	/// <summary>
	/// Tells the server that a background operation (upload, download, archive) failed.
	/// </summary>
	public class OperationFailedCommand : BaseCommand {
		private readonly string _operation;
		private readonly string _reason;

		public OperationFailedCommand(CredentialsModel credentials, string operation, string reason) : base(credentials) {
			_operation = operation;
			_reason = reason;
		}

		protected override string Method {
			get { return "operationfailed"; }
		}

		protected override Dictionary<string, object> CreateParams() {
			return new Dictionary<string, object> {{"operation", _operation}, {"reason", _reason}};
		}
	}
}
