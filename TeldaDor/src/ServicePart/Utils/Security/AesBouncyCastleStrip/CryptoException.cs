using System;
namespace TeldaDor.ServicePart.Utils.Security.AesBouncyCastleStrip
{
    /// <remarks>General cryptography exception.</remarks>
    [Serializable]
    public class CryptoException
        : Exception
    {
        /**
         * base constructor.
         */
        protected CryptoException(string message) : base(message) { }
    }
}
