/*
 * Implements the SDK registration interface by forwarding cheques, events, inventory items and
 * prices to the service's sender components. Cheque converts the SDK model into a normalized core
 * model, adjusts its timestamp, records the amount and hands the cheque to the notification
 * sender. The event and price methods pass their data to singleton sender threads. Every method
 * except InventoryItems reports true as soon as the data is handed over, so that result says
 * nothing about delivery.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using VelsaRo.SDK.Cheque;
using VelsaRo.SDK.Event;
using VelsaRo.SDK.Inventory;
using VelsaRo.SDK.Mi.Context;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.ServicePart.Cheque.Sender;
using TeldaDor.ServicePart.Event;
using TeldaDor.ServicePart.Inventory;
using TeldaDor.ServicePart.Models.Cheque;
using TeldaDor.ServicePart.Models.Price;
using TeldaDor.ServicePart.Price;

namespace TeldaDor.SdkManager.Mi.Context
{
    class RegistrationService : IRegistration
    {
        /// <summary>
        /// When true, Cheque subtracts the machine's current UTC offset from the incoming timestamp
        /// before normalizing it.
        /// </summary>
        private readonly bool _localTsConvert;

        public RegistrationService(bool localTsConvert)
        {
            _localTsConvert = localTsConvert;
        }

        public bool Cheque(ChequeModel cheque, bool block = true, int wait = 0 /* Unused */)
        {
            if (_localTsConvert) { /* Сохраняем старое поведение */
                // The offset is in seconds for the present moment. For example, UTC+3 gives 10800,
                // so a timestamp of 20000 becomes 9200. The caller's cheque object is changed in
                // place.
                long offset = (long)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now.ToUniversalTime()).TotalSeconds;
                cheque.Timestamp = cheque.Timestamp - offset;
            }
            
            // Positions are copied field by field, and marks are always sent as an empty list.
            var newPositions = cheque.Positions.Select(pos => new CoreChequePositionsModel(pos.Name, pos.Count, pos.Total, pos.Discount, pos.Category)
            {
                Seller = pos.Seller,
                ExtId = pos.ExtId,
                Barcode = pos.Barcode
            }).ToList();
            var newMarks = new List<CoreMarkModel>();
            var newAttributes =
                cheque.Attributes.Select(attr => new CoreChequeAttributesModel(attr.Name, attr.Value)).ToList();

            // The POS id comes from the service configuration, not from the cheque. OrigTimestamp
            // is passed through unchanged, while Timestamp is set just below.
            var normalizedCheque = new CoreNormalizedChequeModel(
                cheque.SynthPosExtId, 
                Config.ServiceCredentials.PosId, 
                cheque.Token,
                cheque.Amount, 
                cheque.OrigTimestamp,
                cheque.Currency, 
                cheque.Discount,
                cheque.Cashier, 
                cheque.Payment,
                cheque.ExtId, 
                newPositions, 
                newMarks, 
                newAttributes
            )
            {
                PosExtId = cheque.PosExtId,
                LocalTs = true 
            };

            // The possibly converted cheque timestamp is set first so that the optional correction
            // adds to it. For example, Timestamp 1000 with Delta 5000 ends at 1005.
            normalizedCheque.UpdateTimestamp(cheque.Timestamp);
            
            if (OtherDataModel.Instance.PosProfile != null && Config.KkmData.TimeCorrection)
                normalizedCheque.UpdateTimestamp(normalizedCheque.Timestamp + OtherDataModel.Instance.PosProfile.Delta / 1000);
            
            OtherDataModel.Instance.NotifyChequeCaptured(cheque.Amount);
            GenericChequeNotificationSender.SendChequeCaptured(new ExtendedGenericChequeModel(normalizedCheque));
            return true; 
        }
        
        public bool Event(EventModel eventModel, bool block = true, int wait = 0 /* Unused */)
        {
            EventSenderThread.Instance.SendEvent(eventModel);
            return true;
        }

        public bool InventoryItems(List<InventoryItemModel> inventoryItems, bool block = true, int wait = 0 /* Unused */)
        {
            // Unlike the other methods, this returns the sender's own result.
            return InventoryItemsSender.Instance.InventoryItemsUpdate(inventoryItems);
        }

        public bool PriceCategoryReset()
        {
            PriceSenderThread.Instance.ResetPrices();
            return true;
        }

        public bool PriceInventoryReset()
        {
            PriceSenderThread.Instance.ResetInventory();
            return true;
        }

        public bool PricePosition(string name, Dictionary<string, string> parameters)
        {
            // Each dictionary pair becomes one price parameter, in the dictionary's enumeration
            // order.
            var newParameters = parameters.Select(kv => new CorePriceParameterModel(kv.Key, kv.Value)).ToList();
            var priceModel = new CorePriceModel(name, newParameters);
            PriceSenderThread.Instance.AddPrice(priceModel);
            return true;
        }
    }
}
