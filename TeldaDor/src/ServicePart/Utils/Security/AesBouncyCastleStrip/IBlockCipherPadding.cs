namespace TeldaDor.ServicePart.Utils.Security.AesBouncyCastleStrip
{
	/// <remarks>
	/// A padding scheme to be applied to input for a <see cref="TeldaDor.ServicePart.Utils.Security.AesBouncyCastleStrip.IBufferedCipher"/>
	/// where the underlying algorithm is only able to process input that is a multiple of
	/// its block size.
	/// </remarks>
	public interface IBlockCipherPadding
	{
	    /// <summary>
	    /// Add padding to the passed in block.
	    /// </summary>
	    /// <param name="input">Block to pad.</param>
	    /// <param name="inOff">Offset at which to start padding.</param>
	    /// <returns>The number of bytes of padding added.</returns>
	    int AddPadding(byte[] input, int inOff);
	
	    /// <summary>
	    /// Determine the number of bytes of padding present in a block.
	    /// </summary>
	    /// <param name="input">Block to examine</param>
	    /// <returns>The number of bytes of padding.</returns>
	    int PadCount(byte[] input);
	}
}
