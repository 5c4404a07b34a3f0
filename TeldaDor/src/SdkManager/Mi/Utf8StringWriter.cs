/*
 * A StringWriter that reports UTF-8 instead of its default UTF-16 encoding.
 */
using System.Text;
using System.IO;

namespace TeldaDor.SdkManager.Mi
{
    public class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
    }
}
