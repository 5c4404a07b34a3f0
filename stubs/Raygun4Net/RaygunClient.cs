// STAND-IN for Mindscape.Raygun4Net.RaygunClient (the error-report service client is not served here).
// Only the members ErrorReporter calls. Instead of sending, every report is appended as one line of
// JSON-like text to the file named by the RAYGUN_STANDIN_FILE environment variable, or to
// raygun_reports.log in the current directory, so a run or a test can read it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Mindscape.Raygun4Net
{
    public class RaygunClient
    {
        private static readonly object Sync = new object();
        private readonly string _apiKey;

        public RaygunClient(string apiKey)
        {
            _apiKey = apiKey;
        }

        public string User { get; set; }

        public static string ReportFile
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("RAYGUN_STANDIN_FILE");
                return string.IsNullOrEmpty(path) ? Path.Combine(Directory.GetCurrentDirectory(), "raygun_reports.log") : path;
            }
        }

        public void Send(Exception exception, IList<string> tags, IDictionary userCustomData)
        {
            var sb = new StringBuilder();
            sb.Append("{key=").Append(_apiKey).Append("; user=").Append(User);
            sb.Append("; type=").Append(exception == null ? "" : exception.GetType().FullName);
            sb.Append("; message=").Append(exception == null ? "" : exception.Message.Replace('\n', ' '));
            if (tags != null) sb.Append("; tags=").Append(string.Join(",", tags));
            if (userCustomData != null)
                foreach (DictionaryEntry e in userCustomData)
                    sb.Append("; ").Append(e.Key).Append('=').Append(Convert.ToString(e.Value).Replace('\n', ' '));
            sb.Append('}');
            lock (Sync) File.AppendAllText(ReportFile, sb + Environment.NewLine);
        }

        public void SendInBackground(Exception exception, IList<string> tags, IDictionary userCustomData)
        {
            Task.Run(() => Send(exception, tags, userCustomData));
        }
    }
}
