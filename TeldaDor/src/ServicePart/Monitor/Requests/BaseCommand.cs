using System.Collections.Generic;
using System.Text;
using TeldaDor.Common.Credentials;
using TeldaDor.ServicePart.JsonRpc;
using TeldaDor.ServicePart.Monitor.Helpers;
using Newtonsoft.Json;

namespace TeldaDor.ServicePart.Monitor.Requests {
	/// <summary>
	/// A JSON-RPC request from this client to the monitoring server. Encrypted like the responses
	/// unless DisableEncryption was called.
	/// </summary>
	public abstract class BaseCommand {
		private static bool _disableEncryption;

		protected readonly CredentialsModel Credentials;

		protected BaseCommand(CredentialsModel credentials) {
			Credentials = credentials;
		}

		public static void DisableEncryption() {
			_disableEncryption = true;
		}

		protected abstract string Method { get; }

		protected abstract Dictionary<string, object> CreateParams();

		public byte[] Create() {
			var request = new JsonRpcRequest {Id = RequestIdManager.GetNextRequestId(), Method = Method, Param = CreateParams()};
			var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
			if (Credentials.Set && Credentials.CredentialsStatus == CredentialStatus.Valid && !_disableEncryption)
				return new PacketModel(Credentials, MessageHelpers.EncryptMessage(Credentials, json)).Create();
			return json;
		}
	}
}
