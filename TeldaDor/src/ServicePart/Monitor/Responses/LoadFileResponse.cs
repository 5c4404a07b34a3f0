/*
 * Starts a file download for a monitor request: it reads the url parameter, reports an in-progress
 * error if that url is already queued, and otherwise accepts only an https url on the vendor
 * domain before adding it to the shared downloader queue.
 */
using TeldaDor.ServicePart.Monitor.Downloader;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TeldaDor.ServicePart.Monitor.Responses
{
    public class LoadFileResponse : BaseMonitorResponse
    {

        private static string ParamUrl = "url";

        public override void Execute()
        {
            if (!Parameters.ContainsKey(ParamUrl))
            {
                Error(Errors.INVALID_PARAMS);
                return;
            }
            string url = null;
            try
            {
                // A value that is not a string makes the cast throw, and that is reported as
                // invalid parameters. A null value passes through as a null url.
                url = (string)Parameters[ParamUrl];
            }catch (Exception)
            {
                Error(Errors.INVALID_PARAMS);
                return;
            }
            if (DownloaderThreadSync.Instance.IsFileInDownloadQueue(url))
            {
                Error(Errors.OPERATION_IN_PROGRESS);
            }
            else
            {

                // StartsWith is case-sensitive, so an upper-case scheme prefix is rejected here.
                if (string.IsNullOrEmpty(url) || !url.StartsWith("https://") || !IsVendorHost(url))
                {
                    Error(Errors.INVALID_PARAMS);
                    return;
                }

                DownloaderThreadSync.Instance.AddFile(new DownloaderFileModel(url));
                Success(new Dictionary<string, object>() { { "downloadstarted", true } });
            }
        }

        private static bool IsVendorHost(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.Scheme != Uri.UriSchemeHttps)
            {
                return false;
            }
            string host = uri.Host;
            // The suffix keeps its leading dot so that only real subdomains match, not a host that
            // merely ends with the same letters.
            return host.Equals("mirilor.ru", StringComparison.OrdinalIgnoreCase)
                || host.EndsWith(".mirilor.ru", StringComparison.OrdinalIgnoreCase);
        }
    }
}
