using System;
using System.Collections.Generic;
using System.Linq;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.ServicePart.Models.Price;
using TeldaDor.ServicePart.Models.Server;
using TeldaDor.ServicePart.Utils;
using LogQueueLib;
using LogQueueLib.Models;


namespace TeldaDor.ServicePart.Price {
 public class PriceSenderThread : BaseThread {
  public const ushort PriceRecordType = 1000;
  public const ushort PriceResetRecordType = 1001;
  public const ushort InventoryResetRecordType = 1002;

  private const int DataWaitTimeout = 500;

  private static readonly object SyncRoot = new object();

  private volatile List<CorePriceModel> _prices;
  private volatile bool _priceResetScheduled = false;
  private volatile bool _inventoryResetScheduled = false;

  private LogQueue _queue;
  private static volatile PriceSenderThread _instance;

  private readonly string _baseDirectory;
  private readonly Func<List<CorePriceModel>, bool> _sendAction;
  private readonly RequestIntervalCounter _intervalCounter;

  private readonly Func<bool> _resetAction;
  private readonly Func<bool> _inventoryResetAction;

  public static PriceSenderThread Instance {
   get {
    lock (SyncRoot) {
     if (_instance != null && !_instance.IsRunning())
      _instance.Start(true);
     return _instance;
    }
   }
  }

  public static void Stop(bool block = false, int timeout = -1) {
   lock (SyncRoot) {
    if (_instance == null || !_instance.IsRunning())
     return;

    _instance.StopThread(block, timeout);
   }
  }

  public PriceSenderThread(string baseDirectory, Func<List<CorePriceModel>, bool> sendAction = null,
   Func<bool> resetAction = null, Func<bool> inventoryResetAction = null) {
   _baseDirectory = baseDirectory;
   _instance = this;
   _sendAction = sendAction ?? DefaultSendAction;
   _resetAction = resetAction ?? DefaultResetAction;
   _inventoryResetAction = inventoryResetAction ?? DefaultInventoryResetAction;
   _intervalCounter =
    new RequestIntervalCounter(new List<ulong> {0UL, 200UL, 500UL, 1000UL, 5000UL, 30000UL, 60000UL}, 100u);
   _prices = new List<CorePriceModel>();
  }

  private bool DefaultResetAction() {
   var resetCategory = new Interactions.WWW.PriceCategoryResetRequest();
   var requestResult = resetCategory.Execute();
   if (requestResult.Error == Interactions.WWW.WwwRequestErrorType.OK)
    return true;

   return false;
  }

  private bool DefaultInventoryResetAction() {
   var inventoryResetRequest = new Interactions.WWW.PriceInventoryResetRequest();
   var requestResult = inventoryResetRequest.Execute();
   if (requestResult.Error == Interactions.WWW.WwwRequestErrorType.OK)
    return true;

   return false;
  }

  private bool DefaultSendAction(List<CorePriceModel> priceList) {
   var priceRequest = new Interactions.WWW.PriceUpdateBatchRequest(priceList);
   var requestResult = priceRequest.Execute();
   if (requestResult.Error == Interactions.WWW.WwwRequestErrorType.OK)
    return true;

   return false;
  }

  public void AddPrice(CorePriceModel price) {
   _queue.Write(new Record(PriceRecordType, FormatUtils.SerializeProtobuf(price)));
  }

  public void ResetPrices() {
   _queue.Write(new Record(PriceResetRecordType, new byte[] {0x0}));
  }
  
  public void ResetInventory() {
   _queue.Write(new Record(InventoryResetRecordType, new byte[] {0x0}));
  }

  protected override void OnThreadStart() {
   Log.Info(this, "Starting PriceSenderThread");
   if (_queue == null) {
    _queue = new LogQueue(_baseDirectory, 10, 1048576);
   }
  }

  protected override void OnThreadRun() {
   if (!(OtherDataModel.Instance.PosProfile.State == PosProfileResponseModel.ProfileState.Loaded)) {
    Sleep(1000);
    return;
   }
   
   if (!_intervalCounter.RequestAllowed()) {
    _intervalCounter.WaitIfNeed();
    return;
   }

   if (_prices.Count > 0) {
    var success = _sendAction.Invoke(_prices);
    if (success)
     _prices.Clear();
    _intervalCounter.ReportRequestResult(success);
    if (success && !_priceResetScheduled && !_inventoryResetScheduled)
     _queue.CommitConsumed();
   } else if (_priceResetScheduled) {
    var success = _resetAction.Invoke();
    _priceResetScheduled = !success;
    _intervalCounter.ReportRequestResult(success);
    if (success) {
     // prices will be added later so we need to remove old ones
     _queue.CommitConsumed();
    }
   }
   else if (_inventoryResetScheduled) {
    var success = _inventoryResetAction.Invoke();
    _inventoryResetScheduled = !success;
    _intervalCounter.ReportRequestResult(success);
    if (success) {
     _queue.CommitConsumed();
    }
   } else {
    while (_prices.Count < 990) {
     _queue.WaitForData(DataWaitTimeout);
     var recordsRead = _queue.ReadAtMostN(1);
     if (recordsRead == null || recordsRead.Count == 0) {
      return; //nothing to read, just wait again
     }

     if (recordsRead.First().DataType == PriceResetRecordType) {
      _priceResetScheduled = true;
      // correct sequence must be (PriceReset, Price, Price, ..., Price)
      return; // now, depending on priceResetRequest.Execute() result we either commit or send prices
     }

     if (recordsRead.First().DataType == InventoryResetRecordType) {
      _inventoryResetScheduled = true;
      // correct sequence must be (InventoryReset, Price, Price, ..., Price)
      return; // now, depending on inventoryResetRequest.Execute() result we either commit or send prices
     }

     if (recordsRead.First().DataType == PriceRecordType) {
      var price = FormatUtils.DeserializeProtobuf<CorePriceModel>(recordsRead.First().Data);
      _prices.Add(price);
     }
    }
   }
  }

  protected override void OnThreadStop() {
   Log.Info(this, "Stopping PriceSenderThread");
   if (_queue != null) {
    var queue = _queue;
    _queue = null;
    queue.Dispose();
   }
  }
 }
}
