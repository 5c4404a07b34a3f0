/*
 * Holds a private copy of a key: the array is cloned on construction and on each GetKey call, and
 * null is rejected.
 */
using System;
namespace TeldaDor.ServicePart.Utils.Security.AesBouncyCastleStrip
{
	public class KeyParameter : ICipherParameters
	{
		private readonly byte[] _key;

		public KeyParameter(
			byte[]	key)
		{
			if (key == null)
				throw new ArgumentNullException("key");

			_key = (byte[]) key.Clone();
		}

		public byte[] GetKey()
		{
			return (byte[]) _key.Clone();
		}
	}
}
