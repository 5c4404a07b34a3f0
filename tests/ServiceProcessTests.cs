using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using IniParser;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Starts VelsaRoService.exe under mono-service, as the README does, in a folder of its own.
	/// </summary>
	public class ServiceProcessTests : IDisposable
	{
		readonly string _dir = Path.Combine(Path.GetTempPath(), "svc-" + Guid.NewGuid().ToString("N"));

		public ServiceProcessTests()
		{
			Directory.CreateDirectory(Path.Combine(_dir, "data"));
			Directory.CreateDirectory(Path.Combine(_dir, "plugins"));
			foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
				if (file.EndsWith(".dll") || file.EndsWith("VelsaRoService.exe"))
					File.Copy(file, Path.Combine(_dir, file.EndsWith("VelsaRo.Plugin.FileDevice.dll") ? "plugins" : "", Path.GetFileName(file)));
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		Process Start()
		{
			return Process.Start(new ProcessStartInfo("mono-service",
				"--debug -l:" + Path.Combine(_dir, "lock") + " -d:" + _dir + " " + Path.Combine(_dir, "VelsaRoService.exe"))
				{ UseShellExecute = false });
		}

		string ServiceLog(string name = "kkmgmservice.log")
		{
			var path = Path.Combine(_dir, "data", "logs", name);
			return File.Exists(path) ? File.ReadAllText(path) : "";
		}

		[Fact]
		public void FirstStartWritesDefaultConfigAndExitsZero()
		{
			using (var p = Start())
			{
				Assert.True(p.WaitForExit(60000));
				Assert.Equal(0, p.ExitCode);
			}
			var ini = new FileIniDataParser().ReadFile(Path.Combine(_dir, "data", "config_service.ini"));
			foreach (var section in new[] { "kkm", "monitor", "gui" })
				Assert.True(ini.Sections.ContainsSection(section), section);
		}

		[Fact]
		public void StopShutsTheInteractorAndQueuesAndTheProcessEnds()
		{
			TestEnv.Init();
			File.WriteAllText(Path.Combine(_dir, "data", "config_service.ini"), "[kkm]\ntype = 5\npath = " + Path.Combine(_dir, "exchange") +
				"\napi_url = localhost:" + TestEnv.Api.Port +
				"\n\n[monitor]\nenabled = false\n\n[device_new]\nguid = 0123456789abcdef0123\n");
			File.WriteAllText(Path.Combine(_dir, "data", "credentials.ini"),
				"[credentials]\nposid = 1001\nultramegasecret = s3cret\naccesskey = KEY1001\nhttps = false\n");
			using (var p = Start())
			{
				Assert.True(TestEnv.WaitFor(() => ServiceLog().Contains("Service works without GUI"), 30000));
				Assert.True(TestEnv.WaitFor(() => ServiceLog(DeviceLog).Contains("Watching"), 30000));
				Process.Start("kill", "-TERM " + p.Id).WaitForExit();
				Assert.True(p.WaitForExit(60000));
			}
			var log = ServiceLog();
			foreach (var line in new[] { "chunkedSenderThread is stoped", "Stopping InventoryItemsSender" })
				Assert.Contains(line, log);
			Assert.Contains("Stopped", ServiceLog(DeviceLog));
		}

		[Fact]
		public void InstallerRegistersTheServiceUnderLocalSystem()
		{
			var installers = new VelsaRoService.ProjectInstaller().Installers;
			Assert.Equal(ServiceAccount.LocalSystem, installers.OfType<ServiceProcessInstaller>().Single().Account);
			Assert.Equal("VelsaRoService", installers.OfType<ServiceInstaller>().Single().ServiceName);
		}

		const string DeviceLog = "plugin-VelsaRo.Plugin.FileDevice.log";
	}
}
