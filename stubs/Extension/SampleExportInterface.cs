// STAND-IN new-style extension for local runs: checks and upgrades stored SampleDescriptor documents.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelsaRo.SDK.Mi.PluginInterfaces;

namespace VelsaRo.Extension.Sample
{
	public class SampleExportInterface : IExtensionExportInterface
	{
		public const string DefaultKpiId = "stock_value";
		static readonly string[] Required = { "ShortName", "StoreExtId", "ItemExtId", "ExtensionTypeString" };

		public string ValidateJsonDescriptor(string jsonDescriptor)
		{
			JObject doc;
			try
			{
				doc = JObject.Parse(jsonDescriptor);
			}
			catch (JsonException e)
			{
				return "not a JSON object: " + e.Message;
			}
			foreach (var field in Required)
			{
				if (string.IsNullOrEmpty((string)doc[field]))
					return "field " + field + " is missing";
			}
			return null;
		}

		public string MigrateJsonDescriptorIfNeeded(string jsonDescriptor)
		{
			var doc = JObject.Parse(jsonDescriptor);
			if (doc["KpiId"] != null)
				return null;
			doc["KpiId"] = DefaultKpiId;
			return doc.ToString(Formatting.None);
		}
	}
}
