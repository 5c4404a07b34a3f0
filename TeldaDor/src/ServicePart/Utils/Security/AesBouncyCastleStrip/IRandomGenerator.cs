namespace TeldaDor.ServicePart.Utils.Security.AesBouncyCastleStrip
{
	/// <remarks>Generic interface for objects generating random bytes.</remarks>
	public interface IRandomGenerator
	{
	    /// <summary>Fill the byte array with random bytes.</summary>
	    /// <param name="bytes">The array to be filled.</param>
	    void NextBytes(byte[] bytes);
	
	    /// <summary>Fill part of the byte array with random bytes.</summary>
	    /// <param name="bytes">The array to be filled.</param>
	    /// <param name="start">Where to start putting the bytes in the array.</param>
	    /// <param name="len">The number of bytes to put in the array.</param>
	    void NextBytes(byte[] bytes, int start, int len);
	}
}
