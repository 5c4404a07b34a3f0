// STAND-IN new-style extension for local runs: its stored settings (one LiteDB document in
// data/descriptor.ldb).
using VelsaRo.SDK.Mi.Descriptor;

namespace VelsaRo.Extension.Sample
{
	public class SampleDescriptor : BaseDescriptor
	{
		public string StoreExtId { get; set; }
		public string ItemExtId { get; set; } = "sample-item";
		public double Price { get; set; } = 100;
		public double Stock { get; set; } = 10;
		/// <summary>
		/// Added in the second version of this descriptor; older documents get the default by migration.
		/// </summary>
		public string KpiId { get; set; } = SampleExportInterface.DefaultKpiId;
		/// <summary>
		/// Seconds the worker waits after Start before it sends.
		/// </summary>
		public int SendDelaySeconds { get; set; } = 5;
	}
}
