using System;
using System.Collections.Generic;
using VelsaRo.SDK.Cheque;
using VelsaRo.SDK.Event;
using VelsaRo.SDK.Inventory;
using VelsaRo.SDK.Kpi;

namespace VelsaRo.SDK.Mi.Context
{
	/// <summary>
	/// Services the core hands to one new-style extension.
	/// </summary>
	public interface IContext
	{
		ILogger Log { get; }
		IRegistration Register { get; }
		IStorage Storage { get; }
		IKpi Kpi { get; }
	}

	public enum LoggingEventType
	{
		Debug,
		Info,
		Warn,
		Error,
		Fatal
	}

	public class LogEntry
	{
		public object Clazz { get; set; }
		public LoggingEventType Severity { get; set; }
		public string Message { get; set; }
		public Exception Exception { get; set; }

		public LogEntry(object clazz, LoggingEventType severity, string message, Exception exception = null)
		{
			Clazz = clazz;
			Severity = severity;
			Message = message;
			Exception = exception;
		}
	}

	public interface ILogger
	{
		void Log(LogEntry entry);
	}

	public interface IRegistration
	{
		bool Cheque(ChequeModel cheque, bool block = true, int wait = 0);
		bool Event(EventModel eventModel, bool block = true, int wait = 0);
		bool InventoryItems(List<InventoryItemModel> inventoryItems, bool block = true, int wait = 0);
		bool PriceCategoryReset();
		bool PriceInventoryReset();
		bool PricePosition(string name, Dictionary<string, string> parameters);
	}

	public interface IStorage
	{
		void delete();
		void ensureExists();
		string ExtensionDataPath { get; }
	}

	public interface IKpi
	{
		bool SetKpiValues(List<KpiValueModel> kpiValueModels);
	}
}
