using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using TeldaDor.Common;
using TeldaDor.ServicePart.Cheque.Saver;
using TeldaDor.ServicePart.Models.Cheque;
using TeldaDor.ServicePart.Monitor;
using TeldaDor.ServicePart.Monitor.Services;
using Xunit;

namespace Tests
{
	[Collection("Monitoring")]
	public class MonitoringFileJobsTests
	{
		readonly MonitorHub _hub;

		public MonitoringFileJobsTests(MonitorHub hub)
		{
			_hub = hub;
		}

		static void Started(JObject reply)
		{
			Assert.Equal("started", (string) reply["result"]["result"]);
		}

		/// <summary>Entry names and texts of the zip uploaded as binaryFile.</summary>
		static Dictionary<string, string> Zip(Dictionary<string, string> upload)
		{
			using (var zip = ZipFile.Read(new MemoryStream(MonitorHub.Bytes(upload["binaryFile"]))))
				return zip.Entries.Where(e => !e.IsDirectory).ToDictionary(e => e.FileName, e =>
				{
					var text = new MemoryStream();
					e.Extract(text);
					return System.Text.Encoding.UTF8.GetString(text.ToArray());
				});
		}

		/// <summary>A cheque stored as ChequeSaver stores it; returns its number.</summary>
		static string StoreCheque()
		{
			var cheque = new CoreNormalizedChequeModel(null, "1001", null, 12.5, JavaSystem.CurrentTimeMillis(), 643, 0, "t2cashier", 1, "t2-" + Guid.NewGuid().ToString("N").Substring(0, 8),
				new List<CoreChequePositionsModel> { new CoreChequePositionsModel("t2item", 1, 12.5, 0, "t2cat") }, new List<CoreMarkModel>(), new List<CoreChequeAttributesModel>());
			Directory.CreateDirectory(ChequeSaverCommon.GetChequesDirName());
			using (var file = File.Create(Path.Combine(ChequeSaverCommon.GetChequesDirName(), cheque.Number + ".chq")))
				new DataContractSerializer(typeof(CoreNormalizedChequeModel)).WriteObject(file, cheque);
			return cheque.Number;
		}

		[Fact]
		public void LogStoreAndJsEventArchivesAreUploadedToMupload()
		{
			var number = StoreCheque();
			Log.JsEvent("Click", "t2button", "t2page", "{}");

			Started(_hub.Call("applog", null));
			var logs = _hub.Upload("logs");
			Assert.Equal("/mupload", logs["path"]);
			Assert.Equal("1001", logs["posid"]);
			Assert.Contains(Log.LOG_FILE_NAME_SERVICE, Zip(logs).Keys);

			Started(_hub.Call("store", new { todayonly = true }));
			Assert.Contains("/" + number + ".chq", string.Join("|", Zip(_hub.Upload("store")).Keys));

			Started(_hub.Call("jseventlog", null));
			var js = Zip(_hub.Upload("jseventlog")).Single();
			Assert.StartsWith("kkmgmjseventlog", js.Key);
			Assert.Contains("Click t2button t2page", js.Value);

			Assert.True(TestEnv.WaitFor(() => Directory.GetFiles(AppPaths.DataDirectory, "kkmgm*.zip").Length == 0), "archives left after upload");
		}

		[Fact]
		public void ResentChequeFilesGoBackIntoTheSender()
		{
			var number = StoreCheque();
			var file = "%datadir%/store/" + DateTime.Now.ToString(ChequeSaverCommon.DIRNAME_TEMPLATE) + "/" + number + ".chq";
			Started(_hub.Call("resendcheques", new { files = new[] { file } }));
			Assert.True(TestEnv.WaitFor(() => TestEnv.Api.Requests("purchaseRegisterBatch").Any(r => r.ToString().Contains(number)), 20000), "cheque not resent");
		}

		[Fact]
		public void ResendQueuedBehindLogArchivesIsStillDone()
		{
			var number = StoreCheque();
			StorageService.MakeAppLog(false, false);
			StorageService.MakeAppLog(false, false);
			StorageService.ResendCheques(new List<string> { Path.Combine(ChequeSaverCommon.GetChequesDirName(), number + ".chq") });
			Assert.True(TestEnv.WaitFor(() => TestEnv.Api.Requests("purchaseRegisterBatch").Any(r => r.ToString().Contains(number)), 20000), "queued resend dropped");
		}

		[Fact]
		public void FailedUploadIsReportedAsOperationFailure()
		{
			var path = Path.Combine(AppPaths.DataDirectory, "t2other.txt");
			File.WriteAllText(path, "other file");
			_hub.UploadStatus = 500;
			try
			{
				Started(_hub.Call("otherfile", new { path = "%datadir%/t2other.txt" }));
				var failed = _hub.Message(m => (string) m["method"] == "operationfailed");
				Assert.Equal("upload", (string) failed["params"]["operation"]);
				Assert.StartsWith("3 upload attempts failed", (string) failed["params"]["reason"]);
				Assert.Equal(3, _hub.Uploads("otherfile").Count);
				Assert.Equal("other file", _hub.Uploads("otherfile")[0]["binaryFile"]);
			}
			finally
			{
				_hub.UploadStatus = 200;
			}
		}

		[Fact]
		public void BadRequestsAndBusyJobsAreRefused()
		{
			Assert.False(_hub.Mon.ParseRequest("{\"id\":\"1\",\"method\":"));
			Assert.False(_hub.Mon.ParseRequest("{\"id\":\"1\"}"));

			var logger = MonitorHub.Field(typeof(StorageService), "_loggerSubservice").GetValue(StorageService.Instance);
			var busy = MonitorHub.Field(logger.GetType(), "_loggingInProgress");
			busy.SetValue(logger, true);
			try
			{
				var error = _hub.Call("applog", null)["error"];
				Assert.Equal(Errors.OPERATION_IN_PROGRESS, (int) error["code"]);
				Assert.Equal("Operation in progress", (string) error["message"]);
			}
			finally
			{
				busy.SetValue(logger, false);
			}
		}
	}
}
