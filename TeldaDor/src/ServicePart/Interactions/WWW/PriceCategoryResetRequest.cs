using TeldaDor.ServicePart.JsonRpc;

namespace TeldaDor.ServicePart.Interactions.WWW
{
    /// <summary>
    /// Удаляет все привязки категорий к ценам для ПОС - устройства. Используется при переподключении кассы,
    /// чтобы старая касса не сбивала цены у новой. После удаления только текущая касса имеет привязку.
    /// </summary>
    class PriceCategoryResetRequest : BaseWwwRequest
    {
        /// <summary>
        /// Метод, который переопределяется в дочернем классе. Задает версию API.
        /// </summary>
        /// <returns>версия API, напр. "2.0"</returns>
        protected override string GetApiVersion()
        {
            // Has no parameters, so the body and signature cover only id and method.
            return "2.0";
        }

        /// <summary>
        /// Метод, который переопределяется в дочернем классе. Задает имя запроса.
        /// </summary>
        /// <returns>имя запроса, напр. price.update.bacth</returns>
        protected override string GetMethodName()
        {
            // Clears all category-to-price links for this device on the server.
            return "priceCategoryReset";
        }

        /// <summary>
        /// Метод, который переопределяется в дочернем классе. Продцессит ответ.
        /// </summary>
        /// <param name="response"></param>
        /// <returns>Возвращает NormalOperationResult со всей необходимой информрацией</returns>
        protected override SyncRequestResult ProcessResponse(JsonRpcResponse response)
        {
            // No data is returned; success is judged by Error being 0.
            return new SyncRequestResult(WwwRequestErrorType.OK, null, response);
        }
    }
}
