using System.Collections.Generic;
using System.Linq;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.ServicePart.JsonRpc;
using TeldaDor.ServicePart.Models.Cheque;

namespace TeldaDor.ServicePart.Interactions.WWW
{
    class PurchaseRegisterBatchWwwRequest : BaseWwwRequest
    {
        public PurchaseRegisterBatchWwwRequest(List<CoreNormalizedChequeModel> cheques)
        {
            var purchases = new List<object>();
            foreach (var c in cheques)
            {
                // The dictionary must contain a "poskey" entry, or the indexer throws.
                var dict = c.ToDictionary();
                // A receipt is kept if it has a pos key or if ignoring unbound receipts is off.
                if (!string.IsNullOrEmpty((string)dict["poskey"]) || !Config.KkmData.IgnoreNotBindedCheques)
                {
                    purchases.Add(dict);
                }
                    // not binding and checks - please ignore it
                else
                {
                    // Skipped receipts are only logged; the batch may end up empty and is still
                    // sent.
                    Log.Info(this, $"Cheque {c.Number} is ignored due to notbinded_cheques_ignore=true (posExtId {c.PosExtId})");
                }
            }
            Parameters.Add("receipts", purchases);
        }

        protected override string GetApiVersion()
        {
            return "2.0";
        }

        protected override string GetMethodName()
        {
            return "purchaseRegisterBatch";
        }

        protected override SyncRequestResult ProcessResponse(JsonRpcResponse response)
        {
            // Per-receipt results are not parsed here.
            return new SyncRequestResult(WwwRequestErrorType.OK, null, response);
        }
    }
}
