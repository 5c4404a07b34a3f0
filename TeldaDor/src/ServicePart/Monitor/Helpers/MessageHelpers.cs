using System.Security.Cryptography;
using System.Text;
using TeldaDor.Common.Credentials;
using TeldaDor.ServicePart.Utils.Security;

namespace TeldaDor.ServicePart.Monitor.Helpers {
	public static class MessageHelpers {
		/// <summary>
		/// AES with the SHA-256 of the POS secret as key.
		/// </summary>
		public static byte[] EncryptMessage(CredentialsModel credentials, byte[] message) {
			var aes = new AesBouncyCastle();
			using (var sha = SHA256.Create()) {
				aes.SetKey(sha.ComputeHash(Encoding.UTF8.GetBytes(credentials.PosSecretKey)));
			}
			return aes.Encrypt(message);
		}
	}
}
