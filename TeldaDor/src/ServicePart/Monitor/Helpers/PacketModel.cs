using System;
using System.Collections.Generic;
using System.Text;
using TeldaDor.Common.Credentials;
using Newtonsoft.Json;

namespace TeldaDor.ServicePart.Monitor.Helpers {
	/// <summary>
	/// Wraps an encrypted message for the server: {"posid": ..., "data": base64}.
	/// </summary>
	public class PacketModel {
		private readonly CredentialsModel _credentials;
		private readonly byte[] _data;

		public PacketModel(CredentialsModel credentials, byte[] data) {
			_credentials = credentials;
			_data = data;
		}

		public byte[] Create() {
			var packet = new Dictionary<string, object> {{"posid", _credentials.PosId}, {"data", Convert.ToBase64String(_data)}};
			return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(packet));
		}
	}
}
