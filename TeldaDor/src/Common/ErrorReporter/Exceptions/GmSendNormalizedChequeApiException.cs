/*
 * Exception holding the query string, URL and custom data of a failed request, with the same
 * serializable shape as the other request exceptions. The main constructor builds its message from
 * the type name plus the point-of-sale id when the credentials in Config are set. The keys written
 * by GetObjectData must match those read back by the serialization constructor.
 */
using TeldaDor.Common.Configuration;
using System;
using System.Runtime.Serialization;

namespace TeldaDor.Common.ErrorReporter.Exceptions
{
    [Serializable]
    public class GmSendNormalizedChequeApiException : Exception
    {
        public string Querystring { get; private set; }

        public string Url { get; private set; }

        public object CustomData { get; private set; }

        public GmSendNormalizedChequeApiException() { }

        public GmSendNormalizedChequeApiException(string message) : base(message) { }

        public GmSendNormalizedChequeApiException(string message, Exception inner) : base(message, inner) { }

        public GmSendNormalizedChequeApiException(string querystring, string url, object data) :
            base("GmSendNormalizedChequeApiException" + (Config.ServiceCredentials != null ? (Config.ServiceCredentials.Set ? Config.ServiceCredentials.PosId : "") : ""))
        {
            Querystring = querystring;
            Url = url;
            CustomData = data;
        }

        protected GmSendNormalizedChequeApiException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            if (info != null)
            {
                Querystring = info.GetString("Querystring");
                Url = info.GetString("Url");
                // Restored as object, so the value placed in CustomData has to be serializable for
                // a round trip to succeed.
                CustomData = info.GetValue("CustomData", typeof(object));
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Querystring", Querystring);
            info.AddValue("Url", Url);
            info.AddValue("CustomData", CustomData);
        }

        /// <summary>
        /// Environment.StackTrace gives the stack at the time of reading, not where the exception
        /// was raised.
        /// </summary>
        public override string StackTrace => Environment.StackTrace;
    }
}
