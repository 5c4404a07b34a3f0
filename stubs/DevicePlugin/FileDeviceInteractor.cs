// STAND-IN device plug-in for local runs: a polling thread reads the small files dropped into the
// watch path and reports each one through the plug-in context:
//   *.cheque.json -> cheque, *.event.json -> event, *.price.json -> price ({"Name":..,"Params":{..}}),
//   *.pricereset -> price category reset, *.inventoryreset -> inventory reset.
// A file that fails is renamed to <name>.error so it is not read again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using VelsaRo.SDK.Cheque;
using VelsaRo.SDK.Event;
using VelsaRo.SDK.Interactor.Files;

namespace VelsaRo.Plugin.FileDevice
{
	public class FileDeviceInteractor : BaseFileInteractor
	{
		static readonly string[] Suffixes = { ".cheque.json", ".event.json", ".price.json", ".pricereset", ".inventoryreset" };
		static int _processed, _failed;

		// Static, because the core creates the monitoring command without a context.
		public static string CurrentWatchPath { get; private set; }
		public static bool Running { get; private set; }
		public static int Processed { get { return _processed; } }
		public static int Failed { get { return _failed; } }

		readonly ManualResetEvent _stop = new ManualResetEvent(false);
		Thread _thread;
		int _pollInterval;

		class PriceFile
		{
			public string Name { get; set; }
			public Dictionary<string, string> Params { get; set; }
		}

		public static List<FileInfo> PendingFiles()
		{
			if (CurrentWatchPath == null || !Directory.Exists(CurrentWatchPath))
				return new List<FileInfo>();
			return new DirectoryInfo(CurrentWatchPath).GetFiles()
				.Where(f => Suffixes.Any(s => f.Name.EndsWith(s, StringComparison.OrdinalIgnoreCase)))
				.OrderBy(f => f.LastWriteTimeUtc).ThenBy(f => f.Name, StringComparer.Ordinal).ToList();
		}

		public override void IsStartPossible()
		{
			Directory.CreateDirectory(Context.Config.WatchPath);
		}

		public override bool Init()
		{
			var settings = (FileDeviceSettings)Context.Registration.GetConfig<FileDeviceSettings>() ?? new FileDeviceSettings();
			_pollInterval = settings.PollInterval;
			CurrentWatchPath = Context.Config.WatchPath;
			Directory.CreateDirectory(CurrentWatchPath);
			_stop.Reset();
			_thread = new Thread(Run) { IsBackground = true, Name = "FileDevice" };
			_thread.Start();
			Running = true;
			Context.Log.InfoFormat(this, "Watching {0} every {1} ms, read delay {2} ms", CurrentWatchPath, _pollInterval, FileReadDelay);
			return true;
		}

		public override bool Shutdown()
		{
			_stop.Set();
			if (_thread != null)
				_thread.Join(5000);
			Running = false;
			Context.Log.Info(this, "Stopped");
			return true;
		}

		public override bool IsWorking()
		{
			return _thread != null && _thread.IsAlive;
		}

		public override string GetInteractorName()
		{
			return "FileDevice (" + Context.Config.WatchPath + ")";
		}

		void Run()
		{
			while (!_stop.WaitOne(_pollInterval))
			{
				try
				{
					// A file is read only once it has not been written to for FileReadDelay ms.
					foreach (var file in PendingFiles().TakeWhile(f => (DateTime.UtcNow - f.LastWriteTimeUtc).TotalMilliseconds >= FileReadDelay))
					{
						if (_stop.WaitOne(0))
							break;
						Process(file.FullName);
					}
				}
				catch (Exception e)
				{
					Context.Log.Error(this, "Watch path scan failed", e);
				}
			}
		}

		void Process(string path)
		{
			string name = Path.GetFileName(path).ToLowerInvariant();
			try
			{
				if (name.EndsWith(".cheque.json"))
				{
					var cheque = JsonConvert.DeserializeObject<ChequeModel>(File.ReadAllText(path));
					if (cheque.Timestamp == 0)
						cheque.Timestamp = Context.Helper.ConvertTimestamp(File.GetLastWriteTime(path));
					if (cheque.OrigTimestamp == 0)
						cheque.OrigTimestamp = cheque.Timestamp;
					Context.Events.ChequeCaptured(cheque);
				}
				else if (name.EndsWith(".event.json"))
				{
					var e = JsonConvert.DeserializeObject<EventModel>(File.ReadAllText(path));
					if (e.Ts == 0)
						e.Ts = Context.Helper.ConvertTimestamp(File.GetLastWriteTime(path));
					Context.Events.RegisterEvent(e);
				}
				else if (name.EndsWith(".price.json"))
				{
					var price = JsonConvert.DeserializeObject<PriceFile>(File.ReadAllText(path));
					Context.WebApi.PriceUpdate(price.Name, price.Params ?? new Dictionary<string, string>());
				}
				else if (name.EndsWith(".pricereset"))
					Context.WebApi.PriceCategoryReset();
				else
					Context.WebApi.PriceInventoryReset();

				if (!Context.Helper.CompleteChequeProcessing(path))
					throw new IOException("reported, but could not be completed");
				Interlocked.Increment(ref _processed);
				Context.Log.Info(this, "Processed " + path);
			}
			catch (Exception e)
			{
				Interlocked.Increment(ref _failed);
				Context.Log.Error(this, "Failed to process " + path, e);
				try
				{
					File.Move(path, path + ".error");
				}
				catch (Exception me)
				{
					Context.Log.Error(this, "Failed to set aside " + path, me);
				}
			}
		}
	}
}
