// STAND-IN helper for local runs: writes (or updates, by short name) a SampleDescriptor into
// <data dir>/descriptor.ldb through the core's DbInstanceFactory and DescriptorDao.
// Usage: DescriptorTool.exe <data dir> <short name> <store ext id>   (while the service is stopped)
using System;
using System.IO;
using System.Linq;
using TeldaDor.SdkManager.Mi;
using VelsaRo.Extension.Sample;

namespace DescriptorTool
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.Error.WriteLine("Usage: DescriptorTool.exe <data dir> <short name> <store ext id>");
				return 2;
			}
			Directory.CreateDirectory(args[0]);
			DbInstanceFactory.Init(args[0]);
			using (var manager = DbInstanceFactory.GetDescriptorDbManager())
			{
				var dao = new DescriptorDao(manager.Db);
				var descriptor = dao.FindAll().OfType<SampleDescriptor>().FirstOrDefault(d => d.ShortName == args[1]);
				bool update = descriptor != null;
				if (!update)
					descriptor = new SampleDescriptor { ShortName = args[1] };
				descriptor.StoreExtId = args[2];
				descriptor.ExtensionTypeString = typeof(SampleExtension).AssemblyQualifiedName;
				descriptor.ExportInterfaceTypeString = typeof(SampleExportInterface).AssemblyQualifiedName;
				if (update)
					dao.Update(descriptor);
				else
					dao.Insert(descriptor);
				Console.WriteLine((update ? "Updated" : "Inserted") + " descriptor " + descriptor.Id + " (" + descriptor.ShortName + ") in " + Path.Combine(args[0], "descriptor." + DbInstanceManager.DbExt));
			}
			return 0;
		}
	}
}
