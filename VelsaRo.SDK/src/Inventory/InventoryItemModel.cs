using System;
using ProtoBuf;

namespace VelsaRo.SDK.Inventory
{
	/// <summary>
	/// One stock item for inventoryUpdateBatch.
	/// </summary>
	[ProtoContract]
	public class InventoryItemModel
	{
		[ProtoMember(1)]
		public string StoreExtId { get; set; }

		[ProtoMember(2)]
		public string PriceExtId { get; set; }

		[ProtoMember(3)]
		public bool InMatrix { get; set; }

		[ProtoMember(4)]
		public double Qty { get; set; }

		[ProtoMember(5)]
		public double SellPrice { get; set; }

		[ProtoMember(6)]
		public double PrimeCost { get; set; }

		[ProtoMember(7)]
		public double MinStockLevel { get; set; }

		[ProtoMember(8)]
		public double StockInDays { get; set; }

		[ProtoMember(9)]
		public DateTime SnapshotTime { get; set; }
	}
}
