using System;
using ProtoBuf;

namespace VelsaRo.SDK.Kpi
{
	/// <summary>
	/// One KPI value for KPISetValues; a list of them is queued on disk with protobuf-net.
	/// </summary>
	[ProtoContract]
	public class KpiValueModel
	{
		[ProtoMember(1)]
		public string KpiId { get; set; }

		[ProtoMember(2)]
		public string StoreExtId { get; set; }

		[ProtoMember(3)]
		public double Value { get; set; }

		[ProtoMember(4)]
		public double Weight { get; set; }

		[ProtoMember(5)]
		public DateTime Ts { get; set; }
	}
}
