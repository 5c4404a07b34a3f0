namespace TeldaDor.ServicePart.Utils.Security.AesBouncyCastleStrip
{
	/// <summary>
	/// A padder that adds Pkcs7/Pkcs5 padding to a block.
	/// </summary>
	public class Pkcs7Padding
		: IBlockCipherPadding
	{
		/// <summary>
		/// Add the pad bytes to the passed in block, returning the
		/// number of bytes added.
		/// </summary>
		public int AddPadding(
			byte[]	input,
			int		inOff)
		{
			// The pad value equals the number of bytes added. With a 16-byte block and inOff 13,
			// three bytes of 0x03 are written.
			byte code = (byte)(input.Length - inOff);

			while (inOff < input.Length)
			{
				input[inOff] = code;
				inOff++;
			}

			return code;
		}

		/// <summary>
		/// return the number of pad bytes present in the block.
		/// </summary>
		public int PadCount(
			byte[] input)
		{
			// The last byte gives the pad length. It must be between 1 and the block length, and
			// every one of those trailing bytes must equal it, or the block is rejected.
			int count = input[input.Length - 1];

			if (count < 1 || count > input.Length)
			{
				throw new InvalidCipherTextException("pad block corrupted");
			}

			for (int i = 1; i <= count; i++)
			{
				if (input[input.Length - i] != count)
				{
					throw new InvalidCipherTextException("pad block corrupted");
				}
			}

			return count;
		}
	}
}
