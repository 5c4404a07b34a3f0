using System;
namespace TeldaDor.ServicePart.Utils.Security.AesBouncyCastleStrip
{
    /// <remarks>this exception is thrown if a buffer that is meant to have output copied into it turns out to be too small, or if we've been given
    /// insufficient input. In general this exception will get thrown rather than an OutOfMemoryException.</remarks>
    [Serializable]
    public class DataLengthException
        : CryptoException
    {
        /**
        * base constructor.
        */
        public DataLengthException(string message) : base(message) { }
    }
}
