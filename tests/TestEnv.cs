using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using TeldaDor;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// One service environment per test run, laid out as the service starts: a data folder beside
	/// the binaries, a config pointing at a local JSON-RPC listener, temporary credentials, the
	/// service's own platform objects, logging and Config.Init.
	/// </summary>
	public static class TestEnv
	{
		static readonly object Sync = new object();
		static bool _ready;

		public static string DataDir { get; private set; }
		public static LocalApi Api { get; private set; }

		public static void Init()
		{
			lock (Sync)
			{
				if (_ready) return;
				DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
				if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
				Directory.CreateDirectory(DataDir);
				Environment.SetEnvironmentVariable("RAYGUN_STANDIN_FILE", Path.Combine(DataDir, "raygun.log"));
				Api = new LocalApi();
				Start();
				_ready = true;
			}
		}

		/// <summary>
		/// A method of its own: Mono may run AppPaths' static initializer when it compiles a method
		/// that names it, and the data folder must exist by then.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static void Start()
		{
			File.WriteAllText(Path.Combine(DataDir, "config_service.ini"),
				"[kkm]\ntype = 5\npath = " + Path.Combine(DataDir, "watch") + "\napi_url = localhost:" + Api.Port +
				"\nmonitor_url = localhost:" + FreePort() + "\n\n[monitor]\nenabled = false\n\n[gui]\nicon_position = nowhere\n\n" +
				"[device_new]\nguid = 0123456789abcdef0123\n");
			File.WriteAllText(Path.Combine(DataDir, "credentials.ini"),
				"[credentials]\nposid = 1001\nultramegasecret = s3cret\naccesskey = KEY1001\nhttps = false\n");
			// The service's constructor hands the platform objects to the core.
			new VelsaRoService.VelsaRoService();
			Log.Init();
			TeldaDor.Common.ErrorReporter.ErrorReporter.Init(InterfaceManager.Core.GetErrorReporterKey());
			Config.Init(AppPaths.ConfigFile);
		}

		static bool _serviceStarted;

		/// <summary>
		/// Runs the service's post-init once (senders, queues, plug-in host, POS profile from the
		/// local API), as Service.Start does after the config checks.
		/// </summary>
		public static void StartServicePart()
		{
			Init();
			lock (Sync)
			{
				if (_serviceStarted) return;
				new KkmServicePostInit().Start(true);
				_serviceStarted = true;
			}
		}

		public static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			var port = ((IPEndPoint) l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public static bool WaitFor(Func<bool> condition, int ms = 15000)
		{
			var until = DateTime.Now.AddMilliseconds(ms);
			while (DateTime.Now < until)
			{
				if (condition()) return true;
				System.Threading.Thread.Sleep(50);
			}
			return condition();
		}
	}
}
