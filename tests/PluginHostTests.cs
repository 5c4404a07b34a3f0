using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using TeldaDor.Common;
using TeldaDor.SdkManager.Mi;
using TeldaDor.SdkManager.Mi.Context;
using VelsaRo.SDK;
using VelsaRo.SDK.Interactor;
using VelsaRo.SDK.Inventory;
using VelsaRo.SDK.Mi.Context;
using VelsaRo.SDK.Mi.Descriptor;
using VelsaRo.SDK.Mi.PluginInterfaces;
using Xunit;
using HostPlugins = TeldaDor.SdkManager.PluginManager;
using Extensions = TeldaDor.SdkManager.Mi.PluginManager;
using HostLoader = TeldaDor.SdkManager.PluginLoader;

namespace Tests
{
	public class TestDescriptor : BaseDescriptor
	{
		public string StoreExtId { get; set; }
		public int Version { get; set; }
	}

	public class TestExport : IExtensionExportInterface
	{
		public string ValidateJsonDescriptor(string json)
		{
			return JObject.Parse(json)["StoreExtId"] == null ? "StoreExtId missing" : null;
		}

		public string MigrateJsonDescriptorIfNeeded(string json)
		{
			var doc = JObject.Parse(json);
			if ((int?) doc["Version"] == 2) return null;
			doc["Version"] = 2;
			return doc.ToString();
		}
	}

	public class TestExtension : BaseExtension
	{
		public string Calls = "";
		public IContext Ctx { get { return Context; } }
		public TestDescriptor Desc { get { return (TestDescriptor) Descriptor; } }

		public TestExtension(IContext context, TestDescriptor descriptor) : base(context, descriptor)
		{
		}

		public override bool Init()
		{
			Context.Log.Log(new LogEntry(this, LoggingEventType.Info, "init"));
			Calls += "init;";
			return true;
		}

		public override bool Start()
		{
			Calls += "start;";
			return Context.Register.InventoryItems(new List<InventoryItemModel> { new InventoryItemModel { StoreExtId = Desc.StoreExtId, PriceExtId = "tea", Qty = 3 } });
		}

		public override bool Stop()
		{
			Calls += "stop;";
			return true;
		}
	}

	public class TestInteractor : IBaseKkmInteractor
	{
		public PluginContext Context { get; set; }
		public void IsStartPossible() { }
		public bool Init() { return true; }
		public bool Shutdown() { return true; }
		public bool IsWorking() { return true; }
		public string GetInteractorName() { return "test"; }
	}

	public class NewSettings : IPluginConfig
	{
		public int Port { get; set; } = 7;
	}

	public class LoadedSettings : NewSettings
	{
	}

	public class BadSettings : NewSettings
	{
	}

	public class PluginHostTests
	{
		public PluginHostTests()
		{
			TestEnv.StartServicePart();
			TestEnv.Api.Answer = LocalApi.Default;
		}

		[Fact]
		public void ExtensionIsValidatedMigratedRunWithItsContextAndSendsInventory()
		{
			using (var db = new DbInstanceManager(DbInstanceManager.MemPath, "descriptor"))
			{
				var dao = new DescriptorDao(db.Db);
				foreach (var store in new[] { "s7", null })
					dao.Insert(new TestDescriptor { ShortName = "t1ext", StoreExtId = store, Version = 1, ExtensionTypeString = typeof(TestExtension).AssemblyQualifiedName, ExportInterfaceTypeString = typeof(TestExport).AssemblyQualifiedName });
				var manager = new Extensions();
				manager.Init(dao);
				var ext = (TestExtension) Assert.Single(manager.Extensions).ExtensionInstance;
				Assert.Equal(2, ((TestDescriptor) dao.FindById(ext.Desc.Id)).Version);
				Assert.Equal(2, ext.Desc.Version);
				Assert.IsType<MiContext>(ext.Ctx);
				Assert.Equal(Path.Combine(AppPaths.DataDirectory, "plugindata", "t1ext." + ext.Desc.Id), ext.Ctx.Storage.ExtensionDataPath);
				Assert.True(File.Exists(Path.Combine(AppPaths.LogDirectory, "ext-" + ext.Desc.Id + "-t1ext.log")));
				manager.Start();
				Assert.True(TestEnv.WaitFor(() => TestEnv.Api.Requests("inventoryUpdateBatch").Any(r => (string) r["params"]["items"][0]["store_ext_id"] == "s7")));
				manager.Stop();
				Assert.Equal("init;start;stop;", ext.Calls);
			}
		}

		[Fact]
		public void PluginSettingsAreCreatedLoadedAndDamagedOnesDropThePluginsInteractors()
		{
			File.WriteAllText(Path.Combine(AppPaths.DataDirectory, "plugin.Tests.LoadedSettings.xml"), "<LoadedSettings><Port>42</Port></LoadedSettings>");
			File.WriteAllText(Path.Combine(AppPaths.DataDirectory, "plugin.Tests.BadSettings.xml"), "<BadSettings><Port>x");
			var good = HostLoader.CreateNewContext("VelsaRo.Plugin.T1Good", "VelsaRo.Plugin.T1Good.Plugin").Registration;
			good.RegisterInteractor<TestInteractor>(9101);
			good.RegisterConfig<NewSettings>();
			good.RegisterConfig<LoadedSettings>();
			Assert.Contains("<Port>7</Port>", File.ReadAllText(Path.Combine(AppPaths.DataDirectory, "plugin.Tests.NewSettings.xml")));
			Assert.Equal(42, ((LoadedSettings) good.GetConfig<LoadedSettings>()).Port);
			Assert.NotNull(HostPlugins.FindAndCreateInteractor(9101));

			var bad = HostLoader.CreateNewContext("VelsaRo.Plugin.T1Bad", "VelsaRo.Plugin.T1Bad.Plugin").Registration;
			bad.RegisterInteractor<TestInteractor>(9102);
			bad.RegisterConfig<BadSettings>();
			bad.RegisterInteractor<TestInteractor>(9103);
			Assert.Null(HostPlugins.FindAndCreateInteractor(9102));
			Assert.Null(HostPlugins.FindAndCreateInteractor(9103));
			Assert.NotNull(HostPlugins.FindAndCreateInteractor(9101));
		}
	}
}
