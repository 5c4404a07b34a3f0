using System.Collections.Generic;
using System.Linq;
using TeldaDor.ServicePart.JsonRpc;
using VelsaRo.SDK.Kpi;

namespace TeldaDor.ServicePart.Interactions.WWW
{
    /// <summary>
    /// Class for transferring list of KPIs to server
    /// </summary>
    public class KpiSetValuesRequest : BaseWwwRequest
    {

        /// <summary>
        /// Initialize list
        /// </summary>
        /// <param name="kpiValues">list of КПИ</param>
        public KpiSetValuesRequest(List<KpiValueModel> kpiValues)
        {
            // One entry per KPI value; the key names are the server's field names.
            var batches = kpiValues.Select(value => new Dictionary<string, object>
            {
                {"kpi_id", value.KpiId},
                {"store_ext_id", value.StoreExtId},
                {"ts", value.Ts.ToString("yyyy-MM-ddTHH:mm")}, //2014-02-20T09:33
                {"value", value.Value},
                {"weight", value.Weight}
            }).ToList();
            // A null list throws in Select before anything is sent.
            Parameters.Add("kpis", batches);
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
            return "KPISetValues";
        }

        /// <summary>
        /// Метод, который переопределяется в дочернем классе. Продцессит ответ.
        /// </summary>
        /// <param name="response"></param>
        /// <returns>Возвращает NormalOperationResult со всей необходимой информрацией</returns>
        protected override SyncRequestResult ProcessResponse(JsonRpcResponse response)
        {
            // A successful reply is all the queue sender needs in order to commit the record.
            return new SyncRequestResult(WwwRequestErrorType.OK, null, response);
        }
    }
}
