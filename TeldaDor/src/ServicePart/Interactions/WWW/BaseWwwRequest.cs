using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using GiftomanApi;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.Common.ErrorReporter;
using TeldaDor.Common.ErrorReporter.Exceptions;
using TeldaDor.ServicePart.JsonRpc;
using TeldaDor.ServicePart.Monitor;
using TeldaDor.ServicePart.Utils;
using Newtonsoft.Json;

namespace TeldaDor.ServicePart.Interactions.WWW
{
    /// <summary>
    /// Base for all requests to giftoman server
    /// </summary>
    public abstract class BaseWwwRequest
    {
        /// <summary>
        /// URL to execute
        /// </summary>
        private string _uri;
        /// <summary>
        /// JSON-RPC method name
        /// </summary>
        private string _method;

        /// <summary>
        /// Local codes for transport and parse failures, kept apart from the server error range.
        /// </summary>
        public static readonly int CodeNetwork = -31500;
        public static readonly int CodeParseError = -31700;

        public static readonly int GiftomanErrorOffset = -32000;
        /// <summary>
        /// Server codes that change the stored credential status; every other server error resets
        /// it to Valid.
        /// </summary>
        public static readonly int ServerUnknownTerminal = -32800;
        public static readonly int ServerBlockedTerminal = -32801;
        public static readonly int ServerInvalidSignature = -32802;

        public readonly Dictionary<string, object> Parameters;
        /// <summary>
        /// Retries apply only to WebException; each retry decrements this, so the count is shared
        /// by all Execute calls on one instance.
        /// </summary>
        protected int RetryCount;
        /// <summary>
        /// Строка с параметрами запроса для cоединения. Отрисовывается при при вызове Execute.
        /// </summary>
        private string _request;
        private string _replacedPublicKey;

        protected BaseWwwRequest()
        {
            Parameters = new Dictionary<string,object>();
        }

        /// <summary>
        /// Метод, который переопределяется в дочернем классе. Задает версию API.
        /// </summary>
        /// <returns>версия API, напр. "2.0"</returns>
        protected abstract string GetApiVersion();

        /// <summary>
        /// Метод, который переопределяется в дочернем классе. Задает имя запроса.
        /// </summary>
        /// <returns>имя запроса, напр. price.update.bacth</returns>
        protected abstract string GetMethodName();

        /// <summary>
        /// Метод, который переопределяется в дочернем классе. Продцессит ответ.
        /// </summary>
        /// <returns>результат запроса</returns>
        protected abstract SyncRequestResult ProcessResponse(JsonRpcResponse response);

        /// <summary>
        /// Generate request and start thread to communicate server
        /// </summary>
        public SyncRequestResult Execute()
        {
            // формируем адрес запроса
            var isPosKeySet = !string.IsNullOrEmpty(Config.ServiceCredentials.PosPublicKey);
            if (isPosKeySet)
            {
                // With a public key set, the device URL carries the key and the request goes
                // unsigned; ReplacePublicKey overrides the key for this request only.
                _uri = ( Config.ServiceCredentials.IsUseHttps ? "https://" : "http://") + Config.KkmData.ApiUrl + "/device/" + ( _replacedPublicKey ?? Config.ServiceCredentials.PosPublicKey);
            }
            else
            {
                // Otherwise the legacy endpoint takes pos and device ids in the query string and
                // the body carries a SHA-256 signature.
                _uri = ( Config.ServiceCredentials.IsUseHttps ? "https://" : "http://") + Constants.GetGiftomanUrl() + Config.KkmData.CurrentPort +
                       "/api/" + GetApiVersion() + "?posid=" + Config.ServiceCredentials.PosId + "&sid=" +
                       Config.DeviceGuid + "&strictjson=1";
            }

            // тот метод - тот, который выполняется
            _method = GetMethodName();

            // пишем jsonrpc запрос
            string reqId = RequestIdManager.GetNextRequestId();
            // The hash comes from the unsorted dictionary, while the body is sent with keys
            // sorted.
            var paramHash = GmEncryptionHelpers.CreateSignature(Parameters);
            var sortedKeys = new List<string>();
            foreach (var x in Parameters.Keys)
            {
                sortedKeys.Add(x);
            }
            // Sorted key order makes the serialized body deterministic for a given parameter set.
            sortedKeys.Sort();
            var sortedParameters = new Dictionary<string, object>();
            foreach (var x in sortedKeys)
            {
                sortedParameters.Add(x, Parameters[x]);
            }

            // выставляем сигнатуру, если нужно
            string sign = null;
            if (!isPosKeySet)
            {
                // The signature covers request id, method, parameter hash and secret, so changing
                // any of them after this line breaks it.
                sign = GmEncryptionHelpers.ComputeSha256(reqId + _method + paramHash + Config.ServiceCredentials.PosSecretKey);
            }

            var req = new JsonRpcRequest {Id = reqId, Method = _method, Param = sortedParameters, Signature = sign};
            _request = JsonConvert.SerializeObject(req);
            
            if (isPosKeySet)
            {
                // In public-key mode only the host is logged, not the full URL with the key.
                Log.Info(this, $"Sending WWW request to: {_request} on {Config.KkmData.ApiUrl}");
            }
            else
            {
                Log.Info(this, $"Sending WWW request: {_request} on {_uri}");
            }
            var encoding = new UTF8Encoding();
            var data = encoding.GetBytes(_request);

            var isRepeat = true;
            JsonRpcResponse response = null;
            while (isRepeat)
            {
                isRepeat = false;
                try
                {
                    var webRequest = (HttpWebRequest) WebRequest.Create(_uri);
                    webRequest.Timeout = Constants.WwwRequestTimeoutSeconds*1000;
                    webRequest.Method = "POST";
                    webRequest.ContentType = "application/json";
                    webRequest.ContentLength = data.Length;
                    webRequest.KeepAlive = true;
                    using (var requestStream = webRequest.GetRequestStream())
                    {
                        requestStream.Write(data, 0, data.Length);
                        requestStream.Close();
                        using (var webResponse = (HttpWebResponse) webRequest.GetResponse())
                        {
                            using (var stream = webResponse.GetResponseStream())
                            {
                                if (stream == null)
                                {
                                    throw new ArgumentException("stream");
                                }

                                var reader = new StreamReader(stream);
                                var responseText = reader.ReadToEnd();
                                Log.Info(this, "Server response: " + responseText);
                                response = JsonConvert.DeserializeObject<JsonRpcResponse>(responseText);
                                if (response == null)
                                {
                                    throw new ArgumentException("decoded");
                                }
                                // A reply to a different request id is treated like a malformed
                                // reply, with no retry.
                                if ((string) response.Id != reqId)
                                {
                                    throw new ArgumentException("id");
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error(this, "EXCEPTION: " + e);
                    // ArgumentException means an unusable reply; it is not retried and ends with
                    // the parse error below.
                    if (e is ArgumentException) { }
                    else if (e is WebException)
                    {
                        var we = (WebException) e;
                        if (RetryCount > 0)
                        {
                            Log.Info(this, $"Retrying WWW request {GetType().Name} count left {RetryCount}");
                            RetryCount--;
                            isRepeat = true;
                        }
                        else
                        {
                            // With no retries left, only HTTP 500 is reported to the error
                            // reporter; every network failure returns CodeNetwork.
                            var errorResponse = (HttpWebResponse) we.Response;
                            if (errorResponse != null)
                            {
                                // internal server error oO
                                if (errorResponse.StatusCode == HttpStatusCode.InternalServerError)
                                {
                                    ErrorReporter.ReportException(new GmServerError500Exception(_uri, _request));
                                }
                            }
                            return new SyncRequestResult(CodeNetwork, e.Message, null);
                        }
                    }
                }
                // A pass that set isRepeat goes round again; any other pass without a response ends
                // with a parse error here.
                if (response == null && !isRepeat)
                {
                    return new SyncRequestResult(CodeParseError, "Parse error", null);
                }
            }

            // обрабатываем ответ
            var oldStatus = Config.ServiceCredentials.CredentialsStatus;
            // The credential status is updated before the error is returned, and saved and
            // announced only when it changes.
            if (response.Error != null)
            {
                int code = response.Error.Code;

                if ( code == ServerUnknownTerminal)
                    Config.ServiceCredentials.CredentialsStatus =
                        Common.Credentials.CredentialStatus.UnknownTerminal;
                else if (code== ServerBlockedTerminal)
                    Config.ServiceCredentials.CredentialsStatus =
                        Common.Credentials.CredentialStatus.BlockedTerminal;
                else if (code== ServerInvalidSignature)
                    Config.ServiceCredentials.CredentialsStatus =
                        Common.Credentials.CredentialStatus.InvalidSignature;
                else
                    Config.ServiceCredentials.CredentialsStatus =
                        Common.Credentials.CredentialStatus.Valid;

                if (oldStatus != Config.ServiceCredentials.CredentialsStatus)
                {
                    Config.ServiceCredentials.Save();
                    // send event about status change
                    MonitoringManager.CurrentMonitoring.SendReconnect();
                }

                string message = response.Error.Message;
                Log.Error(this, $"WWW API error, code: {code}, message: {message}, data: {response.Error.Data}");
                return new SyncRequestResult(code, message, null);
            }
            // Any successful response marks credentials Valid, including one whose Result is null.
            Config.ServiceCredentials.CredentialsStatus = Common.Credentials.CredentialStatus.Valid;
            if (oldStatus != Config.ServiceCredentials.CredentialsStatus)
            {
                Config.ServiceCredentials.Save();
                // send event about status change
                MonitoringManager.CurrentMonitoring.SendReconnect();
            }
            if (response.Result != null)
            {
                return ProcessResponse(response);
            }
            // A response with neither error nor result counts as a parse error.
            return new SyncRequestResult(CodeParseError, "Parse error", null);
        }


        public string GetRequestQueryString()
        {
            return _request;
        }

        public string GetRequestUrl()
        {
            return _uri;
        }

        public void ReplacePublicKey(string publicKey)
        {
            _replacedPublicKey = publicKey;
        }
    }
}
