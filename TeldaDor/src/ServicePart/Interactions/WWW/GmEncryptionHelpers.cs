using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace GiftomanApi
{
    /// <summary>
    /// Hashes for signing API requests.
    /// </summary>
    public static class GmEncryptionHelpers
    {
        /// <summary>
        /// Lowercase hex SHA-256 of the UTF-8 bytes of the string.
        /// </summary>
        public static string ComputeSha256(string data)
        {
            using (var sha = SHA256.Create())
            {
                var sb = new StringBuilder(64);
                foreach (var b in sha.ComputeHash(Encoding.UTF8.GetBytes(data)))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Hash of the parameters as compact JSON, keys in the dictionary's own order.
        /// </summary>
        public static string CreateSignature(Dictionary<string, object> parameters)
        {
            return ComputeSha256(JsonConvert.SerializeObject(parameters));
        }
    }
}
