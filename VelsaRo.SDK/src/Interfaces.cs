using System;
using System.Collections.Generic;
using VelsaRo.SDK.Cheque;
using VelsaRo.SDK.Event;
using VelsaRo.SDK.Interactor;
using VelsaRo.SDK.Monitoring;

namespace VelsaRo.SDK
{
	/// <summary>
	/// Entry class of a VelsaRo.Plugin.*.dll; needs a parameterless constructor.
	/// </summary>
	public interface IGiftomanPlugin
	{
		PluginContext Context { get; set; }
		bool Start();
	}

	public enum LocatTsConvertValue
	{
		Unknown,
		Enabled,
		Disabled
	}

	public interface IAppConfig
	{
		string WatchPath { get; }
		string DataDir { get; }
		LocatTsConvertValue GlobalLocatTsConvert { get; }
	}

	public interface IHelper
	{
		bool CompleteChequeProcessing(string path);
		long ConvertTimestamp(DateTime dt);
	}

	public interface IPluginEvents
	{
		void ChequeCaptured(ChequeModel cheque);
		void RegisterEvent(EventModel e);
	}

	public interface IRegistrationService
	{
		void RegisterInteractor<T>(int type) where T : IBaseKkmInteractor;
		void RegisterMonitoringCommand<T>(string command) where T : IMonitoringCommand;
		void RegisterConfig<T>() where T : IPluginConfig;
		IPluginConfig GetConfig<T>() where T : IPluginConfig;
	}

	public interface IWebApi
	{
		void PriceCategoryReset();
		void PriceInventoryReset();
		void PriceUpdate(string name, Dictionary<string, string> parameters);
	}

	/// <summary>
	/// Plug-in settings; implementations are stored with XmlSerializer (public, parameterless ctor).
	/// </summary>
	public interface IPluginConfig
	{
	}
}
