// STAND-IN new-style extension for local runs: once started, its worker waits SendDelaySeconds, then
// sends the stock of one item (inventory items), its stock value (KPI) and a cheque selling one unit,
// and writes the results into last_send.txt in its storage folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using VelsaRo.SDK.Cheque;
using VelsaRo.SDK.Inventory;
using VelsaRo.SDK.Kpi;
using VelsaRo.SDK.Mi.Context;
using VelsaRo.SDK.Mi.PluginInterfaces;

namespace VelsaRo.Extension.Sample
{
	public class SampleExtension : BaseExtension
	{
		readonly SampleDescriptor _descriptor;
		readonly ManualResetEvent _stop = new ManualResetEvent(false);
		Thread _worker;

		public SampleExtension(IContext context, SampleDescriptor descriptor) : base(context, descriptor)
		{
			_descriptor = descriptor;
		}

		void Log(LoggingEventType severity, string message, Exception e = null)
		{
			Context.Log.Log(new LogEntry(this, severity, message, e));
		}

		public override bool Init()
		{
			Context.Storage.ensureExists();
			Log(LoggingEventType.Info, "Initialised for store " + _descriptor.StoreExtId + ", storage " + Context.Storage.ExtensionDataPath);
			return true;
		}

		public override bool Start()
		{
			_stop.Reset();
			_worker = new Thread(Work) { IsBackground = true, Name = "Extension " + _descriptor.ShortName };
			_worker.Start();
			Log(LoggingEventType.Info, "Started");
			return true;
		}

		public override bool Stop()
		{
			_stop.Set();
			bool stopped = _worker == null || _worker.Join(10000);
			Log(stopped ? LoggingEventType.Info : LoggingEventType.Error, stopped ? "Stopped" : "Worker did not stop");
			return stopped;
		}

		void Work()
		{
			if (_stop.WaitOne(_descriptor.SendDelaySeconds * 1000))
				return;
			try
			{
				DateTime now = DateTime.Now;
				var item = new InventoryItemModel
				{
					StoreExtId = _descriptor.StoreExtId,
					PriceExtId = _descriptor.ItemExtId,
					InMatrix = true,
					Qty = _descriptor.Stock,
					SellPrice = _descriptor.Price,
					SnapshotTime = now
				};
				bool inventory = Context.Register.InventoryItems(new List<InventoryItemModel> { item });

				var kpi = new KpiValueModel { KpiId = _descriptor.KpiId, StoreExtId = _descriptor.StoreExtId, Value = _descriptor.Stock * _descriptor.Price, Weight = 1, Ts = now };
				bool kpis = Context.Kpi.SetKpiValues(new List<KpiValueModel> { kpi });

				// Local time in seconds, as the core expects from plug-ins.
				long ts = (long)(now - new DateTime(1970, 1, 1)).TotalSeconds;
				var cheque = new ChequeModel
				{
					SynthPosExtId = _descriptor.StoreExtId,
					ExtId = _descriptor.ShortName + "-" + ts,
					Cashier = _descriptor.ShortName,
					Amount = _descriptor.Price,
					OrigTimestamp = ts,
					Timestamp = ts
				};
				cheque.Positions.Add(new ChequePositionModel { Name = _descriptor.ItemExtId, ExtId = _descriptor.ItemExtId, Count = 1, Total = _descriptor.Price });
				bool sent = Context.Register.Cheque(cheque);

				string result = string.Format("{0:o} inventory={1} kpi={2} cheque={3} {4}", now, inventory, kpis, sent, cheque.ExtId);
				File.WriteAllText(Path.Combine(Context.Storage.ExtensionDataPath, "last_send.txt"), result);
				Log(LoggingEventType.Info, "Sent: " + result);
			}
			catch (Exception e)
			{
				Log(LoggingEventType.Error, "Send failed: " + e.Message, e);
			}
		}
	}
}
