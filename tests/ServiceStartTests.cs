using System;
using System.IO;
using System.Linq;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using IniParser;
using Xunit;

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
