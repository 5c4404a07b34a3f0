/*
 * Guard helpers that throw when a length rule is broken. The bool overload throws when its
 * condition is true, so callers pass the failure case. The buffer overloads throw when off + len
 * exceeds buf.Length: off 12 and len 8 on a 16-byte buffer gives 20 > 16. OutputLength throws the
 * OutputLengthException subtype.
 */
namespace TeldaDor.ServicePart.Utils.Security.AesBouncyCastleStrip
{
    internal class Check
    {
        internal static void DataLength(bool condition, string msg)
        {
            if (condition)
            {
                throw (new DataLengthException(msg));
            }
        }

        internal static void DataLength(byte[] buf, int off, int len, string msg)
        {
            if (off + len > buf.Length)
            {
                throw (new DataLengthException(msg));
            }
        }

        internal static void OutputLength(byte[] buf, int off, int len, string msg)
        {
            if (off + len > buf.Length)
            {
                throw (new OutputLengthException(msg));
            }
        }
    }
}
