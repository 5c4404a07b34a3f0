using System.Collections.Generic;
using Newtonsoft.Json;

namespace TeldaDor.ServicePart.JsonRpc
{
    /// <summary>
    /// JSON-RPC 2.0 request; the signature key is left out when no signature is set.
    /// </summary>
    public class JsonRpcRequest
    {
        [JsonProperty("jsonrpc")]
        public string JsonRpc { get { return "2.0"; } }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("method")]
        public string Method { get; set; }

        [JsonProperty("params")]
        public Dictionary<string, object> Param { get; set; }

        [JsonProperty("signature", NullValueHandling = NullValueHandling.Ignore)]
        public string Signature { get; set; }
    }
}
