/*
 * Forwards SDK web API calls to the shared PriceSenderThread instance. The two reset calls pass
 * straight through, and a price update is rebuilt as a CorePriceModel that is queued with
 * AddPrice.
 */
using System.Collections.Generic;
using TeldaDor.ServicePart.Models.Price;
using TeldaDor.ServicePart.Price;
using VelsaRo.SDK;

namespace TeldaDor.SdkManager.Implementations
{
    class WebApiImpl : IWebApi
    {
        public void PriceCategoryReset()
        {
            PriceSenderThread.Instance.ResetPrices();
        }

        public void PriceInventoryReset()
        {
            PriceSenderThread.Instance.ResetInventory();
        }

        public void PriceUpdate(string name, Dictionary<string, string> parameters)
        {
            // Each dictionary pair becomes one parameter model, in enumeration order, so an empty
            // dictionary still queues a price with an empty parameter list.
            var plist = new List<CorePriceParameterModel>();
            foreach (var parameter in parameters)
            {
                plist.Add(new CorePriceParameterModel(parameter.Key, parameter.Value));
            }
            PriceSenderThread.Instance.AddPrice(new CorePriceModel(name, plist));
        }
    }
}
