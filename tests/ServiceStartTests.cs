using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.Common.Credentials;
using TeldaDor.ServicePart.Utils.Security;
using IniParser;
using IniParser.Model;
using Xunit;
using LogLevel = TeldaDor.Common.Configuration.LogsDataModel.LogLevel;

namespace Tests
{
	public class ServiceStartTests
	{
		public ServiceStartTests()
		{
			TestEnv.Init();
		}

		[Fact]
		public void TemporaryCredentialsAreImportedEncryptedAndConfigFallsBack()
		{
			Assert.Equal("1001", Config.ServiceCredentials.PosId);
			Assert.False(File.Exists(Path.Combine(TestEnv.DataDir, "credentials.ini")));
			var stored = File.ReadAllText(Path.Combine(TestEnv.DataDir, "CredentialsModel")).Trim();
			Assert.True(stored.Length > 0 && stored.All(Uri.IsHexDigit));
			Assert.DoesNotContain("s3cret", stored);
			Assert.Equal("0123456789abcdef0123", Config.DeviceGuid);
			Assert.Contains("Invalid icon_position: nowhere", File.ReadAllText(Path.Combine(AppPaths.LogDirectory, Log.LOG_FILE_NAME_SERVICE)));
		}

		[Fact]
		public void StoredCredentialsSurviveAnIncompleteOrUnsavedImportAndDecryptExactly()
		{
			var aes = new AesBouncyCastle();
			aes.SetKey(Encoding.UTF8.GetBytes("0123456789abcdef"));
			var json = Encoding.UTF8.GetBytes("{\"pos_id\":\"1001\"}");
			Assert.Equal(json, aes.Decrypt(aes.Encrypt(json)));

			var temp = AppPaths.GetCredentialsModelPath("t2credentials.ini");
			File.WriteAllText(temp, "[credentials]\nposid = 3003\nultramegasecret = s3\nhttps = false\n");
			Assert.Equal("3003", CredentialsModel.Load("T2Credentials", "t2credentials.ini").PosId);
			File.WriteAllText(temp, "[credentials]\nposid = 4004\n");
			var kept = CredentialsModel.Load("T2Credentials", "t2credentials.ini");
			Assert.Equal("3003", kept.PosId);
			Assert.Equal("s3", kept.PosSecretKey);

			// A folder in place of the credentials file: the save fails, the import stays.
			Directory.CreateDirectory(AppPaths.GetCredentialsModelPath("T2Unsaved"));
			File.WriteAllText(temp, "[credentials]\nposid = 5005\nultramegasecret = s5\n");
			CredentialsModel.Load("T2Unsaved", "t2credentials.ini");
			Assert.True(File.Exists(temp));
		}

		[Fact]
		public void BadGuiValueFallsBackAndNewLogLevelsReachLoggersInUse()
		{
			var gui = new KeyDataCollection();
			gui.AddKey("icon_position", "left");
			gui.AddKey("autorotate", "often");
			Assert.Equal(GuiDataModel.EmptyValue, GuiDataModel.Load(gui).Autorotate);
			Config.Valid = true;

			Log.Info("t2levels", "t2 first line");
			Log.UpdateLogLevels(new List<LogLevel> { LogLevel.Error, LogLevel.Fatal });
			try
			{
				Log.Info("t2levels", "t2 hidden info");
				Log.Error("t2levels", "t2 shown error");
			}
			finally
			{
				Log.UpdateLogLevels(new List<LogLevel> { LogLevel.Info, LogLevel.Warn, LogLevel.Error, LogLevel.Fatal });
			}
			var log = File.ReadAllText(Path.Combine(AppPaths.LogDirectory, Log.LOG_FILE_NAME_SERVICE));
			Assert.Contains("t2 shown error", log);
			Assert.DoesNotContain("t2 hidden info", log);
		}
	
		[Fact]
		public void PosProfileIsRequestedAndSavedAtStart()
		{
			TestEnv.StartServicePart();
			var request = TestEnv.Api.Requests("POSProfile").First();
			Assert.Equal("/device/KEY1001", (string) request["path"]);
			Assert.Contains("[profile]", File.ReadAllText(AppPaths.OtherDataFile));
			Assert.Equal(TeldaDor.ServicePart.Models.Server.PosProfileResponseModel.ProfileState.Loaded, OtherDataModel.Instance.PosProfile.State);
		}
	}
}
