using System;
namespace TeldaDor.ServicePart.Utils.Security.AesBouncyCastleStrip
{
    /// <summary>
    /// this exception is thrown if we try to output bytes when the <see cref="DataLengthException"/>
    /// destination buffer doesn't have enough space, or if we try to finalise an cipher which
    /// does not have enough space in the buffer left to handle the remaining bytes.
    /// </summary>
    /// <seealso cref="DataLengthException" />
    [Serializable]
    public class OutputLengthException
        : DataLengthException
    {
        /**
        * base constructor.
        */
        public OutputLengthException(string message) : base(message) { }
    }
}
