using System.Collections.Generic;
using TeldaDor.ServicePart.JsonRpc;
using TeldaDor.ServicePart.Models.Price;

namespace TeldaDor.ServicePart.Interactions.WWW
{
    /// <summary>
    /// Sends price names together with their parameter maps in a single batch.
    /// </summary>
    class PriceUpdateBatchRequest : BaseWwwRequest
    {
        /// <summary>
        /// Инициализация объекта.
        /// </summary>
        /// <param name="priceModels">массив моделей цен</param>
        public PriceUpdateBatchRequest(List<CorePriceModel> priceModels)
        {
            var prices = new List<Dictionary<string, object>>();
            foreach (var c in priceModels)
            {
                // описание прайса
                var price = new Dictionary<string, object> { {"name", c.Name} };
                // Missing parameters become an empty object, so every price carries a params key.
                if (c.Params != null)
                {
                    // параметры прайса
                    var priceParameters = new Dictionary<string, object>();
                    foreach (var pricePar in c.Params)
                    {
                        // A repeated parameter name throws here, before any request is sent.
                        priceParameters.Add(pricePar.Name, pricePar.Value);
                    }
                    price.Add("params", priceParameters);
                }
                else
                {
                    price.Add("params", new Dictionary<string, object>());
                }
                prices.Add(price);
            }
            // Order of prices follows the input list.
            Parameters.Add("items", prices);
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
            return "priceUpdateBatch";
        }

        /// <summary>
        /// Метод, который переопределяется в дочернем классе. Продцессит ответ.
        /// </summary>
        /// <param name="response"></param>
        /// <returns>Возвращает NormalOperationResult со всей необходимой информрацией</returns>
        protected override SyncRequestResult ProcessResponse(JsonRpcResponse response)
        {
            // No per-item results are parsed; callers inspect Response for them.
            return new SyncRequestResult(WwwRequestErrorType.OK, null, response);
        }
    }
}
