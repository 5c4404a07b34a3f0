namespace TeldaDor.ServicePart.Utils.Security.AesBouncyCastleStrip
{
	/// <remarks>Interface that a message digest conforms to.</remarks>
	public interface IDigest
	{
	    /// <returns>The digest size in bytes.</returns>
	    int GetDigestSize();
	
	    /// <summary>Update the message digest with a single byte.</summary>
	    /// <param name="input">The input byte to be entered.</param>
	    void Update(byte input);
	
	    /// <summary>Update the message digest with a block of bytes.</summary>
	    /// <param name="input">The byte array containing the data.</param>
	    /// <param name="inOff">The offset into the byte array where the data starts.</param>
	    /// <param name="length">The length of the data.</param>
	    void BlockUpdate(byte[] input, int inOff, int length);
	
	    /// <summary>Close the digest, producing the final digest value.</summary>
	    /// <remarks>
	    /// The doFinal call leaves the digest reset.
	    /// Key data used by the digest cannot be recovered after a call to
	    /// <c>doFinal</c>.
	    /// </remarks>
	    /// <param name="output">The array the digest is to be copied into.</param>
	    /// <param name="outOff">The offset into the array the digest is to start at.</param>
	    int DoFinal(byte[] output, int outOff);
	}
}
