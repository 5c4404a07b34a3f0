using System.Collections.Generic;
using TeldaDor.Common.Credentials;

namespace TeldaDor.ServicePart.Monitor.Requests {
	/// <summary>
	/// Carries the results of a test started by runtest.
	/// </summary>
	public class TestFinishedCommand : BaseCommand {
		private readonly Dictionary<string, object> _result;

		public TestFinishedCommand(CredentialsModel credentials, Dictionary<string, object> result) : base(credentials) {
			_result = result;
		}

		protected override string Method {
			get { return "testfinished"; }
		}

		protected override Dictionary<string, object> CreateParams() {
			return _result;
		}
	}
}
