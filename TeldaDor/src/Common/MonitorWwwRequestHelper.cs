/*
 * Talks to a remote monitoring service over HTTP. RequestForHelp posts the POS id, a timestamp and
 * a SHA-256 signature as form data, and returns the response body or "NOTOK" on any failure.
 * RequestCredentials fetches by hash with a GET and lets exceptions reach the caller. DownloadFile
 * saves a URL's content to a local file. Both request helpers go through the system default proxy
 * with the current user's credentials, and return "" when the response has no stream.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text;

using TeldaDor.Common.Configuration;

using GiftomanApi;

namespace TeldaDor.Common
{
    public static class MonitorWwwRequestHelper
    {
        private const string HelpUrl = "https://api.monitoring.example/monit/help";
        private const string GetHashUrl = "https://api.monitoring.example/monit/c/{0}";

        public static string RequestForHelp()
        {
            try
            {
                string posId = Config.ServiceCredentials.PosId;
                // The timestamp is JavaSystem.CurrentTimeMillis as text. It is also part of the
                // signed string, so the ts field and the signature must use the same value.
                string timestamp = JavaSystem.CurrentTimeMillis().ToString();

                Dictionary<string, string> dict = new Dictionary<string, string>
                {
                    { "posid", posId },
                    { "ts", timestamp },
                    { "signature",  GmEncryptionHelpers.ComputeSha256(posId + timestamp + Config.ServiceCredentials.PosSecretKey) }
                };

                return HttpPost(HelpUrl, dict);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return "NOTOK";
            }
        }

        public static string RequestCredentials(string hash)
        {
            // The hash is inserted into the URL path as it is, without escaping.
            string uri = string.Format(GetHashUrl, hash);

            return HttpGet(uri);
        }

        public static void DownloadFile(string url, string filename)
        {
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(url, filename);
            }
        }

        private static string HttpGet(string url)
        {
            HttpWebRequest req = (HttpWebRequest) WebRequest.Create(url);
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // This sets credentials on the shared default proxy object, so the change applies
            // process-wide, not just to this request.
            proxy.Credentials = CredentialCache.DefaultCredentials;
            req.Proxy = proxy;
            req.Method = "GET";

            using (HttpWebResponse resp = (HttpWebResponse) req.GetResponse())
            using (Stream data = resp.GetResponseStream())
            {
                if (data == null) return "";
                using (StreamReader reader = new StreamReader(data))
                {
                    // A non-success HTTP status makes GetResponse throw, so this line is reached
                    // only for successful responses.
                    return reader.ReadToEnd();
                }
            }
        }

        private static string HttpPost(string url, Dictionary<string, string> postParameters)
        {
            HttpWebRequest req = (HttpWebRequest) WebRequest.Create(url);
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            proxy.Credentials = CredentialCache.DefaultCredentials;
            req.Proxy = proxy;
            req.Method = "POST";

            string postData = "";
            foreach (string key in postParameters.Keys)
            {
                // Builds "key=value&" for each entry, leaving a trailing "&", for example
                // "posid=...&ts=...&signature=...&".
                postData += Uri.EscapeUriString(key) + "=" + Uri.EscapeUriString(postParameters[key]) + "&";
            }

            byte[] data = Encoding.UTF8.GetBytes(postData);

            req.ContentType = "application/x-www-form-urlencoded";
            // The length is the UTF-8 byte count, not the string length, so it matches what is
            // written below.
            req.ContentLength = data.Length;

            using (Stream reqStream = req.GetRequestStream())
            {
                reqStream.Write(data, 0, data.Length);
                reqStream.Close();
            }

            using (HttpWebResponse resp = (HttpWebResponse) req.GetResponse())
            using (Stream resStream = resp.GetResponseStream())
            {
                if (resStream == null) return "";
                using (StreamReader reader = new StreamReader(resStream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
