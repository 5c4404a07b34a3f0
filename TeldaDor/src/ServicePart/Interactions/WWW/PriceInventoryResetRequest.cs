using TeldaDor.ServicePart.JsonRpc;

namespace TeldaDor.ServicePart.Interactions.WWW
{
    /// <summary>
    /// Сбрасывает привязку прайс/инветарь. Что такое ExtId подробнее смотри в рейм-док.
    /// </summary>
    class PriceInventoryResetRequest : BaseWwwRequest
    {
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
            // The method name uses dotted form, unlike the camel-case names of the other requests.
            return "price.inventoryReset";
        }

        /// <summary>
        /// Метод, который переопределяется в дочернем классе. Продцессит ответ.
        /// </summary>
        /// <param name="response"></param>
        /// <returns>Возвращает NormalOperationResult со всей необходимой информрацией</returns>
        protected override SyncRequestResult ProcessResponse(JsonRpcResponse response)
        {
            // Success yields no Data; the raw reply stays in Response.
            return new SyncRequestResult(WwwRequestErrorType.OK, null, response);
        }
    }
}
