using System;
using System.Collections.Generic;
using System.Text;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.Common.Credentials;
using TeldaDor.ServicePart.JsonRpc;
using TeldaDor.ServicePart.Monitor.Helpers;
using Newtonsoft.Json;

namespace TeldaDor.ServicePart.Monitor.Responses
{
    /// <summary>
    /// Base class for monitor JSON-RPC responses
    /// </summary>
    public abstract class BaseMonitorResponse
    {
        /// <summary>
        /// Static, so after DisableEncryption every later response from every command goes out as
        /// plain JSON for the rest of the process. Nothing here sets it back.
        /// </summary>
        private static bool _forceNotEncrypted = false;

        private object _id;
        protected IDictionary<string, object> Parameters;
        private IResponseCallback _callback;

        public abstract void Execute();

        /// <summary>
        /// Configure command
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="parameters">Parameters</param>
        public void Configure(object id, IDictionary<string, object> parameters)
        {
            // Must run before Execute. Error and Success send the stored id, and CheckParameters
            // reads Parameters.
            _id = id;
            Parameters = parameters;
        }

        /// <summary>
        /// Send an error without additional data
        /// </summary>
        /// <param name="code">Error code</param>
        protected void Error(int code)
        {
            // Without a callback from SetResponseCallback, errors and results are silently
            // dropped.
            if (_callback != null)
                _callback.SendError(_id, code, null);
        }

        /// <summary>
        /// Send an errorwith additional data
        /// </summary>
        /// <param name="code">Error code</param>
        /// <param name="data">Custom additional error data. Can be null</param>
        protected void Error(int code, object data)
        {
            if (_callback != null)
                _callback.SendError(_id, code, data);
        }

        /// <summary>
        /// Send a success response
        /// </summary>
        /// <param name="map">Custom result map. null interpreted as empty</param>
        protected void Success(Dictionary<string, object> map)
        {
            if (_callback != null)
                _callback.SendResult(_id, map);
        }

        public void SetResponseCallback(IResponseCallback callback)
        {
            _callback = callback;
        }

        public object GetId()
        {
            return _id;
        }

        /// <summary>
        /// Generated success result JSON-RPC message
        /// </summary>
        /// <param name="credentials">Model with auth tokens</param>
        /// <param name="id">Message Id</param>
        /// <param name="result">Result node</param>
        /// <returns></returns>
        public static byte[] GenerateResult(CredentialsModel credentials, object id, Dictionary<string, object> result)
        {
            var response = new JsonRpcResponse {Id = id, Result = result};
            return CreateResponse(credentials, response);
        }

        /// <summary>
        /// Generates error JSON PRC result
        /// </summary>
        /// <param name="credentials">Model with auth tokens</param>
        /// <param name="id">Message Id</param>
        /// <param name="code">Error code</param>
        /// <param name="data">Additional data</param>
        /// <returns></returns>
        public static byte[] GenerateError(CredentialsModel credentials, object id, int code, object data)
        {
            // The message text is looked up from the code, so callers supply only the code and the
            // data.
            var response = new JsonRpcResponse {Id = id, Error = new JsonRpcError {Code = code, Message = Errors.GetMessageByCode(code), Data = data}};
            return CreateResponse(credentials, response);
        }

        /// <summary>
        /// Force disable encryption for all responses
        /// Use for error messages on bad crypto
        /// </summary>
        public static void DisableEncryption()
        {
            _forceNotEncrypted = true;
        }

        /// <summary>
        /// Generates raw response. In dev mode returns raw JSON-RPC response. In production mode - encrypted response
        /// </summary>
        /// <param name="credentials">Model with auth tokens</param>
        /// <param name="response">Response to send</param>
        /// <returns>response in JSON</returns>
        private static byte[] CreateResponse(CredentialsModel credentials, JsonRpcResponse response)
        {
            // Encrypts only when credentials are set and valid and encryption is not forced off.
            // Otherwise the response is plain UTF-8 JSON.
            if (credentials.Set && credentials.CredentialsStatus == CredentialStatus.Valid && !_forceNotEncrypted)
            {
                try
                {
                    return new PacketModel(credentials, 
                            MessageHelpers.EncryptMessage(credentials, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(response)))).Create();
                }
                catch (Exception)
                {
                    // If encrypting or packing fails, the caller gets the exception: a response
                    // that should be encrypted is never sent as plain JSON.
                    throw;
                }
            }
            
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Check if JSON string is result or error
        /// </summary>
        /// <param name="str">String to check</param>
        /// <returns></returns>
        public static bool IsResultOrError(string str)
        {
            JsonRpcResponse response;
            
            try
            {
                response = JsonConvert.DeserializeObject<JsonRpcResponse>(str);
            }
            catch (Exception)
            {
                return false;
            }

            if (response == null)
                return false;
            // Valid JSON with neither result nor error, such as "{}", does not count as a
            // response.
            if (response.Result == null && response.Error == null)
                return false;

            return true;
        }

        /// <summary>
        /// Replace sugar with values. Sugar in strings used
        /// to determine suite paths across different platforms
        /// 
        /// Available:
        /// %appdir%        - service application dir
        /// %datadir%       - user defined data directory
        /// %configfile%    - path to config file
        /// 
        /// NB - %datadir% defined in %configfile% after load,
        /// therefore you can`t use %datadir% in %configfile%
        /// </summary>
        /// <returns>Sentence with replaced sugar entries</returns>
        protected string FixSugar(string sentence)
        {
            // The last character of AppDirectory is dropped, so "C:\App\" becomes "C:\App" and
            // "%appdir%\x" gives a single separator. An empty AppDirectory would throw here.
            sentence = sentence.Replace("%appdir%", AppPaths.AppDirectory.Remove(AppPaths.AppDirectory.Length - 1));
            sentence = sentence.Replace("%datadir%", AppPaths.DataDirectory);
            sentence = sentence.Replace("%configfile%", AppPaths.ConfigFile);
            sentence = sentence.Replace("%pathfromconfig%", Config.KkmData.Path);
            
            // Sugar is replaced first, so %VAR% entries inside the substituted paths are expanded
            // too.
            return Environment.ExpandEnvironmentVariables(sentence);
        }

        /// <summary>
        /// Checks if param exists in the parameters and is not empty,
        /// sends error message otherwise
        /// </summary>
        /// <param name="variableName">Variable name to check</param>
        /// <returns>variable value or null (if null also error message was send)</returns>
        protected string CheckParameters(string variableName)
        {
            // Every failure path sends INVALID_PARAMS itself. Callers should only check for null
            // and return, without sending another error.
            if (!Parameters.ContainsKey(variableName))
            {
                Error(Errors.INVALID_PARAMS);
                return null;
            }

            string value;
            try
            {
                // A non-string value such as a number or bool fails the cast and is treated as
                // invalid.
                value = (string) Parameters[variableName];
            }
            catch (Exception)
            {
                Error(Errors.INVALID_PARAMS);
                return null;
            }

            if (string.IsNullOrEmpty(value))
            {
                Error(Errors.INVALID_PARAMS);
                return null;
            }
            return value;
        }

        /// <summary>
        /// Process boolean obj
        /// </summary>
        /// <param name="obj">value</param>
        /// <returns>normalized bool</returns>
        protected bool ProcessBool(object obj)
        {
            if (obj is bool)
            {
                return (bool)obj;
            }

            if (obj is string)
            {
                // Case-sensitive: only exactly "1" or "true" give true, so "True" or "yes" give
                // false.
                return "1".Equals((string)obj) || "true".Equals((string)obj);
            }

            if (obj is int)
            {
                // Integers may arrive boxed as int or long. Only the value 1 is true, so 0 and 2
                // are both false.
                return (int)obj == 1;
            }

            if (obj is long)
            {
                return (long)obj == 1L;
            }

            // null, floating-point values and any other type throw, so callers must handle the
            // exception.
            throw new InvalidOperationException();
        }
    }
}
