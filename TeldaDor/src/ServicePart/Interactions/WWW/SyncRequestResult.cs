using TeldaDor.ServicePart.JsonRpc;

namespace TeldaDor.ServicePart.Interactions.WWW
{
    /// <summary>
    /// Request result data
    /// </summary>
    public class SyncRequestResult
    {
        /// <summary>
        /// Error code of the result
        /// </summary>
        public int Error { get; private set; }
        
        /// <summary>
        /// Result data (if no errors)
        /// </summary>
        public object Data { get; private set; }

        /// <summary>
        /// Raw last request response
        /// </summary>
        public JsonRpcResponse Response { get; private set; }

        /// <summary>
        /// Создает объект результата из основной информации
        /// </summary>
        /// <param name="error">код ошибки</param>
        /// <param name="data">данные</param>
        /// <param name="response">последний запрос</param>
        public SyncRequestResult(int error, object data, JsonRpcResponse response)
        {
            // 0 means success; negative values are local or server error codes.
            Error = error;
            // Set only by requests that parse their reply, for example the profile request.
            Data = data;
            Response = response;
        }
    }
}
