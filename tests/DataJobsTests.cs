using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using IniParser;
using IniParser.Model;
using Newtonsoft.Json.Linq;
using TeldaDor;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.Common.Credentials;
using TeldaDor.SdkManager.Implementations;
using TeldaDor.SdkManager.Mi.Context;
using TeldaDor.ServicePart.Cheque.ChunkedSender;
using TeldaDor.ServicePart.Models.Cheque;
using TeldaDor.ServicePart.Models.Server;
using TeldaDor.ServicePart.Utils;
using VelsaRo.SDK.Cheque;
using VelsaRo.SDK.Event;
using VelsaRo.SDK.Kpi;
using Xunit;

namespace Tests
{
	public class DataJobsTests
	{
		public DataJobsTests()
		{
			TestEnv.StartServicePart();
			TestEnv.Api.Answer = LocalApi.Default;
		}

		static string Reports()
		{
			var path = Path.Combine(TestEnv.DataDir, "raygun.log");
			if (!File.Exists(path)) return "";
			using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				return reader.ReadToEnd();
		}

		static bool Reported(string type, string text)
		{
			return TestEnv.WaitFor(() => Reports().Split('\n').Any(l => l.Contains(type) && l.Contains(text)));
		}

		static List<JToken> Sent(string method, string path, string value)
		{
			return TestEnv.Api.Requests(method).SelectMany(r => r["params"].SelectTokens(path)).Where(t => (string) t == value).Select(t => (JToken) t.Parent.Parent).ToList();
		}

		static JToken Receipt(string number)
		{
			return Sent("purchaseRegisterBatch", "receipts[*].id", number).FirstOrDefault();
		}

		static ChequeModel Cheque(string posExtId, double amount, long ts)
		{
			var cheque = new ChequeModel { SynthPosExtId = "shop1", PosExtId = posExtId, ExtId = "ext-" + ts, Cashier = "Ann", Amount = amount, OrigTimestamp = ts, Timestamp = ts };
			cheque.Positions.Add(new ChequePositionModel { Name = "Tea", ExtId = "tea", Count = 1, Total = amount });
			return cheque;
		}

		[Fact]
		public void PluginChequeIsRetriedAfterRejectionReportedSentAndStored()
		{
			int calls = 0;
			TestEnv.Api.Answer = r => (string) r["method"] == "purchaseRegisterBatch" && Interlocked.Increment(ref calls) == 1 ? LocalApi.Error(r, -32001) : LocalApi.Default(r);
			// A store folder older than 30 days, with a folder inside, goes when a cheque is stored.
			var old = Path.Combine(AppPaths.ChequeStoreDirectory, "2001-01-01");
			Directory.CreateDirectory(Path.Combine(old, "inner"));
			try
			{
				new PluginEventsImpl().ChequeCaptured(Cheque(null, 12.5, 1700000100));
				// Number: original timestamp + POS id from the credentials + amount in cents.
				const string number = "170000010010011250";
				var stored = Path.Combine(AppPaths.ChequeStoreDirectory, DateTime.Now.ToString("yyyy-MM-dd"), number + ".chq");
				Assert.True(TestEnv.WaitFor(() => File.Exists(stored)), "stored copy");
				Assert.True(TestEnv.WaitFor(() => !Directory.Exists(old)), "old store folder left");
				Assert.Equal(2, Sent("purchaseRegisterBatch", "receipts[*].id", number).Count);
				Assert.Equal("Tea", (string) Receipt(number)["positions"][0]["name"]);
				Assert.True(Reported("GmSendNormalizedChequeApiException", number), "rejected batch reported");
			}
			finally
			{
				TestEnv.Api.Answer = LocalApi.Default;
			}
		}

		[Fact]
		public void ChequeFromAMappedPosIsRenumberedBeforeSending()
		{
			var old = OtherDataModel.Instance.PosProfile;
			var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			var mapped = PosProfileResponseModel.Process(JObject.Parse("{ts:" + now + ",posMap:{EXT7:{posId:'2002',publicKey:'PK2002'}}}"), now);
			mapped.State = PosProfileResponseModel.ProfileState.Loaded;
			OtherDataModel.Instance.SetPosProfile(mapped);
			try
			{
				new RegistrationService(false).Cheque(Cheque("EXT7", 3, 1700000300));
				Assert.True(TestEnv.WaitFor(() => Receipt("17000003002002300") != null), "renumbered with the mapped POS id");
				Assert.Equal("PK2002", (string) Receipt("17000003002002300")["poskey"]);
			}
			finally
			{
				OtherDataModel.Instance.SetPosProfile(old);
				TestEnv.Api.Answer = LocalApi.Default;
			}
		}

		[Fact]
		public void ChunkLeftByAStoppedSenderIsSentByTheNextOne()
		{
			var dir = Path.Combine(Path.GetTempPath(), "chunks-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			var cheque = new CoreNormalizedChequeModel("shop1", "1001", null, 4, 1700000400, 0, 0, "Bob", 1, "x-4",
				new List<CoreChequePositionsModel>(), new List<CoreMarkModel>(), new List<CoreChequeAttributesModel>());
			var stopped = new ChunkedChequeSenderThread(dir, 100, 500, 1, 5000);
			stopped.Start(true);
			stopped.Add(new ExtendedGenericChequeModel(cheque));
			Assert.True(TestEnv.WaitFor(() => Directory.GetFiles(dir, "*.chqp").Any(f => new FileInfo(f).Length > 0)));
			stopped.StopThread();
			var next = new ChunkedChequeSenderThread(dir, 100, 500, 1, 5000);
			next.Start(true);
			next.StartWorkers();
			try
			{
				Assert.True(TestEnv.WaitFor(() => Receipt(cheque.Number) != null), "recovered cheque sent");
				Assert.True(TestEnv.WaitFor(() => Directory.GetFiles(dir, "*.chqp").Length == 0), "chunk file removed");
			}
			finally
			{
				next.StopThread();
				Directory.Delete(dir, true);
				TestEnv.Api.Answer = LocalApi.Default;
			}
		}

		[Fact]
		public void RejectedBatchWithoutNormalisedChequesIsRetried()
		{
			var dir = Path.Combine(Path.GetTempPath(), "chunks-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			Func<JObject, bool> empty = r => (string) r["method"] == "purchaseRegisterBatch" && !r["params"]["receipts"].Any();
			int calls = 0;
			TestEnv.Api.Answer = r => empty(r) && Interlocked.Increment(ref calls) == 1 ? LocalApi.Error(r, -32001) : LocalApi.Default(r);
			var sender = new ChunkedChequeSenderThread(dir, 100, 500, 1, 5000);
			sender.Start(true);
			sender.StartWorkers();
			try
			{
				sender.Add(new ExtendedGenericChequeModel());
				Assert.True(TestEnv.WaitFor(() => TestEnv.Api.Requests("purchaseRegisterBatch").Count(empty) == 2), "batch not sent again");
				Assert.True(TestEnv.WaitFor(() => Directory.GetFiles(dir, "*.chqp").Length == 0), "chunk file left");
			}
			finally
			{
				sender.StopThread();
				Directory.Delete(dir, true);
				TestEnv.Api.Answer = LocalApi.Default;
			}
		}

		[Fact]
		public void EventAndKpiValuesWaitOutAnHttp500WhichIsReported()
		{
			int calls = 0;
			TestEnv.Api.Answer = r => (string) r["method"] == "registerEvent" && Interlocked.Increment(ref calls) == 1 ? null : LocalApi.Default(r);
			try
			{
				var e = new EventModel { Name = "door_open", Ts = 1700000200 };
				e.Params.Add(new EventParamModel { Name = "door", Value = "back" });
				new PluginEventsImpl().RegisterEvent(e);
				new KpiService().SetKpiValues(new List<KpiValueModel> { new KpiValueModel { KpiId = "k1", StoreExtId = "s1", Value = 7, Weight = 1, Ts = new DateTime(2024, 2, 20, 9, 33, 0) } });
				Assert.True(TestEnv.WaitFor(() => Sent("KPISetValues", "kpis[*].kpi_id", "k1").Count == 1), "KPI values sent");
				var events = Sent("registerEvent", "name", "door_open");
				Assert.Equal(2, events.Count);
				Assert.Equal("back", (string) events[1]["params"]["door"]);
				var kpi = Sent("KPISetValues", "kpis[*].kpi_id", "k1")[0];
				Assert.Equal("2024-02-20T09:33", (string) kpi["ts"]);
				Assert.Equal(7, (double) kpi["value"]);
				Assert.True(Reported("GmServerError500Exception", "registerEvent"), "HTTP 500 reported");
			}
			finally
			{
				TestEnv.Api.Answer = LocalApi.Default;
			}
		}

		[Fact]
		public void PricesAndResetsReachTheApiInQueueOrder()
		{
			var order = new List<string>();
			TestEnv.Api.Answer = r =>
			{
				if (((string) r["method"]).StartsWith("price"))
					lock (order) order.Add(r["method"] + ":" + r["params"].SelectTokens("items[*].name").FirstOrDefault());
				return LocalApi.Default(r);
			};
			try
			{
				var api = new WebApiImpl();
				api.PriceUpdate("tea", new Dictionary<string, string> { { "price", "10" } });
				api.PriceCategoryReset();
				api.PriceUpdate("milk", new Dictionary<string, string> { { "price", "5" } });
				api.PriceInventoryReset();
				Assert.True(TestEnv.WaitFor(() => { lock (order) return order.Count >= 4; }));
				Assert.Equal(new[] { "priceUpdateBatch:tea", "priceCategoryReset:", "priceUpdateBatch:milk", "price.inventoryReset:" }, order);
			}
			finally
			{
				TestEnv.Api.Answer = LocalApi.Default;
			}
		}

		[Fact]
		public void ProfileUpdateFailsOnTerminalStatusesAndSavesANewProfile()
		{
			var old = OtherDataModel.Instance.PosProfile;
			var update = typeof(ProfileUpdater).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance);
			var updater = new ProfileUpdater();
			try
			{
				var statuses = new Dictionary<int, CredentialStatus> { { -32800, CredentialStatus.UnknownTerminal }, { -32801, CredentialStatus.BlockedTerminal }, { -32802, CredentialStatus.InvalidSignature } };
				foreach (var s in statuses)
				{
					TestEnv.Api.Answer = r => LocalApi.Error(r, s.Key);
					Assert.False((bool) update.Invoke(updater, null));
					Assert.Equal(s.Value, Config.ServiceCredentials.CredentialsStatus);
				}
				TestEnv.Api.Answer = r => LocalApi.Result(r, JObject.Parse("{ts:" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ",driverId:'drv-2',posMap:{EXT9:{posId:'3003'}}}"));
				Assert.True((bool) update.Invoke(updater, null));
				Assert.Equal(CredentialStatus.Valid, Config.ServiceCredentials.CredentialsStatus);
				Assert.Equal("3003", OtherDataModel.Instance.PosProfile.GetPosIdFromPosMap("EXT9"));
				Assert.Contains("drv-2", File.ReadAllText(AppPaths.OtherDataFile));
			}
			finally
			{
				Config.ServiceCredentials.CredentialsStatus = CredentialStatus.Valid;
				OtherDataModel.Instance.SetPosProfile(old);
				OtherDataModel.Instance.SavePosProfile(true);
				TestEnv.Api.Answer = LocalApi.Default;
			}
		}

		[Fact]
		public void ProfileRetryScheduleStepsUpCapsAndStepsBack()
		{
			var profile = new RequestIntervalCounter(new List<ulong> { 0, 5000, 30000, 60000, 300000, 600000 }, 500);
			Assert.True(profile.RequestAllowed());
			profile.ReportRequestResult(false);
			Assert.Equal(5000UL, profile.MsecRemain());
			Assert.Throws<InvalidOperationException>(() => profile.ReportRequestResult(false));

			// The same shape in milliseconds; 12 ms rounds up to three 5 ms steps.
			var counter = new RequestIntervalCounter(new List<ulong> { 0, 12, 30, 60 }, 5);
			var waits = new List<ulong>();
			foreach (var ok in new[] { false, false, false, false, true, true, true })
			{
				counter.ReportRequestResult(ok);
				waits.Add(counter.MsecRemain());
				while (!counter.RequestAllowed()) counter.WaitIfNeed();
			}
			Assert.Equal(new ulong[] { 15, 30, 60, 60, 30, 15, 0 }, waits);
		}

		[Fact]
		public void PosProfileSurvivesProcessSaveAndLoad()
		{
			var profile = PosProfileResponseModel.Process(JObject.Parse("{ts:10000,withGui:true,driverId:'d1',posMap:{EXT1:{posId:'11',publicKey:'PK11'}}}"), 7000);
			var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
			try
			{
				var parser = new FileIniDataParser();
				profile.Save(parser, new IniData(), file, true);
				var loaded = PosProfileResponseModel.Load(parser.ReadFile(file));
				Assert.Equal(3000, loaded.Delta);
				Assert.True(loaded.IsWithGui);
				Assert.Equal("d1", loaded.DriverId);
				Assert.Equal("11", loaded.GetPosIdFromPosMap("EXT1"));
				Assert.Equal("PK11", loaded.GetPublicKeyFromPosMap("EXT1"));
				Assert.Equal(PosProfileResponseModel.ProfileState.NotLoaded, loaded.State);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
