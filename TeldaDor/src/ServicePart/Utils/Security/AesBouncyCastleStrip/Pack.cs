/*
 * Converts a uint to and from four bytes at bs[off] through bs[off + 3], least significant first.
 * For example, 0x12345678 is written as 78 56 34 12, and reading those bytes back gives the same
 * value.
 */
namespace TeldaDor.ServicePart.Utils.Security.AesBouncyCastleStrip
{
    internal static class Pack
	{
		internal static void UInt32_To_LE(
			uint	n,
			byte[]	bs,
			int		off)
		{
            bs[off]     = (byte)(n);
			bs[off + 1] = (byte)(n >> 8);
			bs[off + 2] = (byte)(n >> 16);
			bs[off + 3] = (byte)(n >> 24);
		}

		internal static uint LE_To_UInt32(
			byte[]	bs,
			int		off)
		{
			return (uint)bs[off]
				| ((uint)bs[off + 1] << 8)
				| ((uint)bs[off + 2] << 16)
				| ((uint)bs[off + 3] << 24);
		}
	}
}
