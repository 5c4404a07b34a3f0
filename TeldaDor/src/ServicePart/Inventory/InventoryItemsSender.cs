using System.Collections.Generic;
using System.IO;
using System.Linq;
using LogQueueLib;
using LogQueueLib.Models;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.ServicePart.Interactions.WWW;
using TeldaDor.ServicePart.Models.Server;
using TeldaDor.ServicePart.Utils;
using VelsaRo.SDK.Inventory;

namespace TeldaDor.ServicePart.Inventory
{
    /// <summary>
    /// Queues inventory items on disk, one record per item, and once the profile is loaded sends
    /// them in batches through inventoryUpdateBatch; a batch is committed only after it is accepted.
    /// </summary>
    public class InventoryItemsSender : BaseThread
    {
        public const ushort InventoryItemRecordType = 1000;

        private LogQueue _queue;
        private readonly string _baseDirectory;
        private readonly int _maxBatchSize;
        private readonly int _dataWaitTimeout;
        private readonly List<InventoryItemModel> _items = new List<InventoryItemModel>();
        private readonly RequestIntervalCounter _intervalCounter;

        public static InventoryItemsSender Instance { get; private set; }

        /// <param name="baseDirectory">queue directory</param>
        /// <param name="maxBatchSize">most items per request</param>
        /// <param name="dataWaitTimeout">longest wait for queued data, ms</param>
        public InventoryItemsSender(string baseDirectory, int maxBatchSize, int dataWaitTimeout)
        {
            _baseDirectory = baseDirectory;
            _maxBatchSize = maxBatchSize;
            _dataWaitTimeout = dataWaitTimeout;
            _intervalCounter = new RequestIntervalCounter(new List<ulong> {0, 200, 500, 1000, 5000, 30000, 60000}, 100);
            Instance = this;
            // Started at once, so items left on disk by an earlier run are sent too.
            Start(true);
        }

        public bool InventoryItemsUpdate(List<InventoryItemModel> items)
        {
            try
            {
                foreach (var item in items)
                    _queue.Write(new Record(InventoryItemRecordType, FormatUtils.SerializeProtobuf(item)));
            }
            catch (IOException e)
            {
                Log.Error(this, $"Cannot write inventory items to the queue: {e.Message}");
                return false;
            }
            return true;
        }

        public void Stop(int timeoutMs)
        {
            StopThread(true, timeoutMs);
        }

        protected override void OnThreadStart()
        {
            Log.Info(this, "Starting InventoryItemsSender");
            if (_queue == null)
                _queue = new LogQueue(_baseDirectory, 10, 1048576);
        }

        protected override void OnThreadRun()
        {
            if (OtherDataModel.Instance.PosProfile.State != PosProfileResponseModel.ProfileState.Loaded)
            {
                Sleep(_dataWaitTimeout);
                return;
            }

            if (_items.Count == 0)
            {
                _queue.WaitForData(_dataWaitTimeout);
                var records = _queue.ReadAtMostN(_maxBatchSize);
                if (records == null) return;
                // Skips the queue's own commit records.
                _items.AddRange(records.Where(r => r.DataType == InventoryItemRecordType)
                    .Select(r => FormatUtils.DeserializeProtobuf<InventoryItemModel>(r.Data)));
                if (_items.Count == 0) return;
            }

            if (!_intervalCounter.RequestAllowed())
            {
                _intervalCounter.WaitIfNeed();
                return;
            }

            var success = new InventoryUpdaterBatchRequest(_items).Execute().Error == WwwRequestErrorType.OK;
            _intervalCounter.ReportRequestResult(success);
            if (success)
            {
                _items.Clear();
                _queue.CommitConsumed();
            }
        }

        protected override void OnThreadStop()
        {
            Log.Info(this, "Stopping InventoryItemsSender");
            if (_queue != null)
            {
                var queue = _queue;
                _queue = null;
                queue.Dispose();
            }
        }
    }
}
