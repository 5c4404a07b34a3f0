namespace TeldaDor.ServicePart.Utils.Security.AesBouncyCastleStrip
{
	/// <summary>
	/// Marker for the parameters a cipher of the strip is initialised with.
	/// </summary>
	public interface ICipherParameters
	{
	}
}
