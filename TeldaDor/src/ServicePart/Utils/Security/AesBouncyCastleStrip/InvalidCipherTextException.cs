using System;
namespace TeldaDor.ServicePart.Utils.Security.AesBouncyCastleStrip
{
	/// <summary> this exception is thrown whenever we find something we don't expect in a
	/// message.
	/// </summary>
	/// <seealso cref="CryptoException">
	/// </seealso>
	[Serializable]
	public class InvalidCipherTextException:CryptoException
	{
		/// <summary> base constructor.</summary>
		public InvalidCipherTextException(string message):base(message)
		{

		}
	}
}
