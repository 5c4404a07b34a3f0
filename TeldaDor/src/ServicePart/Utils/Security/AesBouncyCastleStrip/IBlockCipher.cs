using System;

namespace TeldaDor.ServicePart.Utils.Security.AesBouncyCastleStrip
{
	/// <remarks>Block cipher engines are expected to conform to this interface.</remarks>
	public interface IBlockCipher
	{
	    /// <returns>The name of the algorithm this cipher implements.</returns>
	    String AlgorithmName { get; }
	
	    /// <summary>
	    /// Initialise the cipher.
	    /// </summary>
	    /// <param name="forEncryption">If true the cipher is initialised for encryption, if false for decryption.</param>
	    /// <param name="parameters">The key and other data required by the cipher.</param>
	    /// <exception cref="ArgumentException">If the parameters argument is inappropriate.</exception>
	    void Init(bool forEncryption, ICipherParameters parameters);
	
	    /// <returns>The block size for this cipher, in bytes.</returns>
	    int GetBlockSize();
	
	    /// <returns>
	    /// Indicates whether this cipher can handle partial blocks.
	    /// </returns>
	    bool IsPartialBlockOkay { get; }
	
	    /// <summary>Process a block.</summary>
	    /// <param name="inBuf">The input buffer.</param>
	    /// <param name="inOff">The offset into <c>inBuf</c> that the input block begins.</param>
	    /// <param name="outBuf">The output buffer.</param>
	    /// <param name="outOff">The offset into <c>outBuf</c> to write the output block.</param>
	    /// <exception cref="DataLengthException">If input block is wrong size, or outBuf too small.</exception>
	    /// <returns>The number of bytes processed and produced.</returns>
	    int ProcessBlock(byte[] inBuf, int inOff, byte[] outBuf, int outOff);
	
	    /// <summary>Reset the cipher to the same state as it was after the last init (if there was one).</summary>
	    void Reset();
	}
}
