using System.Collections.Generic;
using TeldaDor.Common.Configuration;
using TeldaDor.Common.Credentials;
using TeldaDor.ServicePart.Interactions.KKM;

namespace TeldaDor.ServicePart.Monitor.Requests {
	/// <summary>
	/// Periodic state report: credentials, register interactor, cheques today and GUI.
	/// </summary>
	public class StatusCommand : BaseCommand {
		public StatusCommand(CredentialsModel credentials) : base(credentials) { }

		protected override string Method {
			get { return "status"; }
		}

		protected override Dictionary<string, object> CreateParams() {
			return new Dictionary<string, object> {
				{"credset", Credentials.Set},
				{"credstatus", (int) Credentials.CredentialsStatus},
				{"kkmworking", KkmManager.Instance.IsWorking()},
				{"chequethread", KkmManager.Instance.IsWithChequeThread()},
				{"cheques", OtherDataModel.Instance.GetChequesCount()},
				{"gui", InterfaceManager.DataExchanger != null ? InterfaceManager.DataExchanger.GetGuiStatusCode() : 0}
			};
		}
	}
}
