using System.Linq;
using TeldaDor.ServicePart.JsonRpc;
using VelsaRo.SDK.Event;

namespace TeldaDor.ServicePart.Interactions.WWW
{
    /// <summary>
    /// Class for transferring event to server
    /// </summary>
    class RegisterEventWwwRequest : BaseWwwRequest
    {
        /// <summary>
        /// Initialize object.
        /// </summary>
        /// <param name="ev"> event that need to registr</param>
        public RegisterEventWwwRequest(EventModel ev)
        {
            Parameters.Add("name", ev.Name);
            // ts is passed as is, so its JSON form is whatever the serializer produces for that
            // type.
            Parameters.Add("ts", ev.Ts);
            // params is left out entirely when there are none, rather than sent empty.
            if (ev.Params != null && ev.Params.Count>0)
            {
                // A repeated parameter name throws while the request is being built, so the queued
                // event keeps failing on every retry.
                var sparams = ev.Params.ToDictionary(p => p.Name, p => p.Value);
                Parameters.Add("params", sparams);
            }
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
            return "registerEvent";
        }

        /// <summary>
        /// Метод, который переопределяется в дочернем классе. Продцессит ответ.
        /// </summary>
        /// <param name="response"></param>
        /// <returns>Возвращает NormalOperationResult со всей необходимой информрацией</returns>
        protected override SyncRequestResult ProcessResponse(JsonRpcResponse response)
        {
            // Error 0 here lets the event sender commit the queued event.
            return new SyncRequestResult(WwwRequestErrorType.OK, null, response);
        }
    }
}
