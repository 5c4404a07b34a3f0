/*
 * Exception carrying an error text, a URL and a line number as serializable properties. The
 * three-argument constructor appends the point-of-sale id to the message when the credentials in
 * Config are set. The serialization constructor and GetObjectData use the same three keys, so they
 * must change together.
 */
using TeldaDor.Common.Configuration;
using System;
using System.Runtime.Serialization;

namespace TeldaDor.Common.ErrorReporter.Exceptions
{
    [Serializable]
    // ReSharper disable once HierarchicalPackagesDeclareTypesNotViaNamespaces
    public class GmJsException : Exception
    {
        public string Exception { get; private set; }

        public string Url { get; private set; }

        public int Line { get; private set; }

        public GmJsException() { }

        public GmJsException(string message) : base(message) { }

        public GmJsException(string message, Exception inner) : base(message, inner) { }

        public GmJsException(string exception, string url, int line) :
            base("GmJsException" + (Config.ServiceCredentials != null ? (Config.ServiceCredentials.Set ? Config.ServiceCredentials.PosId : "") : ""))
        {
            Exception = exception;
            Url = url;
            Line = line;
        }

        protected GmJsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The null check lets construction proceed without restoring the three properties when
            // no data is supplied.
            if (info != null)
            {
                Exception = info.GetString("Exception");
                Url = info.GetString("Url");
                Line = info.GetInt32("Line");
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Exception", Exception);
            info.AddValue("Url", Url);
            info.AddValue("Line", Line);
        }

        /// <summary>
        /// Environment.StackTrace is the stack at the moment the property is read, not the stack
        /// where the exception was thrown.
        /// </summary>
        public override string StackTrace => Environment.StackTrace;
    }
}
