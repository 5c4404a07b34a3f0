using System.Collections.Generic;
using System.Linq;
using TeldaDor.Common;
using TeldaDor.ServicePart.JsonRpc;
using VelsaRo.SDK.Inventory;

namespace TeldaDor.ServicePart.Interactions.WWW
{
    /// <summary>
    /// Class for transferring list of inventories to server
    /// </summary>
    public class InventoryUpdaterBatchRequest : BaseWwwRequest
    {

        /// <summary>
        /// Инициализация объекта.
        /// </summary>
        /// <param name="inventoryItemModels">список объектов InvetoryModel для добавления на сеовер</param>
        public InventoryUpdaterBatchRequest(List<InventoryItemModel> inventoryItemModels)
        {
            // One dictionary per item; keys are the server field names and must not be renamed.
            var batches = inventoryItemModels.Select(item => new Dictionary<string, object>
            {
                {"store_ext_id", item.StoreExtId},
                {"price_ext_id", item.PriceExtId},
                {"snapshot_datetime", item.SnapshotTime.ToString("yyyy-MM-ddTHH:mm")}, //2014-02-20T09:33
                {"in_matrix", item.InMatrix},
                {"qty", item.Qty},
                {"sell_price" , item.SellPrice},
                {"prime_cost" , item.PrimeCost},
                {"min_stock_level", item.MinStockLevel},
                {"stock_in_days", item.StockInDays}
            }).ToList();
            // An empty input list sends an empty items array rather than skipping the request.
            Parameters.Add("items", batches);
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
            return "inventoryUpdateBatch";
        }

        /// <summary>
        /// Метод, который переопределяется в дочернем классе. Продцессит ответ.
        /// </summary>
        /// <param name="response"></param>
        /// <returns>Возвращает NormalOperationResult со всей необходимой информрацией</returns>
        protected override SyncRequestResult ProcessResponse(JsonRpcResponse response)
        {
            // Success carries no parsed data; callers that need details read Response.
            return new SyncRequestResult(WwwRequestErrorType.OK, null, response);
        }
    }
}
