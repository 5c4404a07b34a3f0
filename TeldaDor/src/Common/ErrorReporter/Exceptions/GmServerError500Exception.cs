/*
 * Exception recording the URL and query of a request, serializable through GetObjectData and the
 * matching protected constructor.
 */
using System;
using System.Runtime.Serialization;

namespace TeldaDor.Common.ErrorReporter.Exceptions
{

    [Serializable]
    public class GmServerError500Exception : Exception
    {
        public string Url { get; private set; }

        public string Query { get; private set; }

        public GmServerError500Exception() { }

        public GmServerError500Exception(string message) : base(message) { }

        public GmServerError500Exception(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// The message is always the bare type name; unlike the request exceptions, no
        /// point-of-sale id is appended.
        /// </summary>
        public GmServerError500Exception(string url, string query) : base("GmServerError500Exception")
        {
            Url = url;
            Query = query;
        }

        protected GmServerError500Exception(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Both values are read back under the same keys that GetObjectData writes.
            if (info != null)
            {
                Url = info.GetString("Url");
                Query = info.GetString("Query");
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Url", Url);
            info.AddValue("Query", Query);
        }

        /// <summary>
        /// Shows the stack at the point of reading, not at the throw.
        /// </summary>
        public override string StackTrace => Environment.StackTrace;
    }
}
