/*
 * Hooks a process-wide TLS server certificate check into ServicePointManager that accepts a
 * certificate only when the platform reported no policy errors.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace TeldaDor.Common
{
    internal static class CertManager
    {
        public static void Install()
        {
            ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
        }

        private static bool ValidateServerCertificate(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
