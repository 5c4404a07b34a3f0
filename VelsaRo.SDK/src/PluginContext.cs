namespace VelsaRo.SDK
{
	/// <summary>
	/// Services the core hands to one plug-in.
	/// </summary>
	public class PluginContext
	{
		public ILog Log { get; private set; }
		public IAppConfig Config { get; private set; }
		public IPluginEvents Events { get; private set; }
		public IRegistrationService Registration { get; private set; }
		public IWebApi WebApi { get; private set; }
		public IHelper Helper { get; private set; }

		public PluginContext(ILog log, IAppConfig config, IPluginEvents events, IRegistrationService registration, IWebApi webApi, IHelper helper)
		{
			Log = log;
			Config = config;
			Events = events;
			Registration = registration;
			WebApi = webApi;
			Helper = helper;
		}
	}
}
