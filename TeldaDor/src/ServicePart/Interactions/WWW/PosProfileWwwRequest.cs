using GiftomanApi;
using TeldaDor.Common;
using TeldaDor.ServicePart.JsonRpc;
using TeldaDor.ServicePart.Models.Server;
using Newtonsoft.Json.Linq;

namespace TeldaDor.ServicePart.Interactions.WWW
{
    /// <summary>
    /// Fetches the terminal profile; while the profile is not loaded the event sender does not
    /// send.
    /// </summary>
    class PosProfileWwwRequest : BaseWwwRequest
    {
        private long _queryStartTime;
 
        public PosProfileWwwRequest()
        {
            // The request start time is taken at construction, so reuse should call
            // UpdateStartTime first.
            UpdateStartTime();
        }

        public void UpdateStartTime()
        {
            // Milliseconds timestamp handed to the profile parser along with the result.
            _queryStartTime = JavaSystem.CurrentTimeMillis();
        }

        /// <summary>
        /// Метод, который переопределяется в дочернем классе. Задает версию API.
        /// </summary>
        /// <returns>версия API, напр. "2.0"</returns>
        protected override string GetApiVersion()
        {
            return "2.0";
        }

        /// <summary>
        /// Метод, который переопределяется в дочернем классе. Задает имя запроса.
        /// </summary>
        /// <returns>имя запроса, напр. price.update.bacth</returns>
        protected override string GetMethodName()
        {
            return "POSProfile";
        }

        /// <summary>
        /// Метод, который переопределяется в дочернем классе. Продцессит ответ.
        /// </summary>
        /// <param name="response"></param>
        /// <returns>Возвращает NormalOperationResult со всей необходимой информрацией</returns>
        protected override SyncRequestResult ProcessResponse(JsonRpcResponse response)
        {
            // The parser gets the time the query started, measured before the network call.
            var r = PosProfileResponseModel.Process(response.Result, _queryStartTime);
            // Marking Loaded is what lets the event sender begin draining its queue once the
            // profile is stored.
            r.State = PosProfileResponseModel.ProfileState.Loaded;
            return new SyncRequestResult(WwwRequestErrorType.OK, r, response);
        }
    }
}
