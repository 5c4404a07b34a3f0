using System.Collections.Generic;

namespace VelsaRo.SDK.Cheque
{
	/// <summary>
	/// A cheque as a plug-in reports it; the core turns it into its normalized model.
	/// </summary>
	public class ChequeModel
	{
		public string SynthPosExtId { get; set; }
		public string PosExtId { get; set; }
		public string Token { get; set; }
		public string Cashier { get; set; }
		public string ExtId { get; set; }
		public double Amount { get; set; }
		public double Discount { get; set; }
		public int Currency { get; set; }
		public int Payment { get; set; }
		public long OrigTimestamp { get; set; }
		public long Timestamp { get; set; }
		public List<ChequePositionModel> Positions { get; set; } = new List<ChequePositionModel>();
		public List<ChequeAttributeModel> Attributes { get; set; } = new List<ChequeAttributeModel>();
	}

	public class ChequePositionModel
	{
		public string Name { get; set; }
		public double Count { get; set; }
		public double Total { get; set; }
		public double Discount { get; set; }
		public string Category { get; set; }
		public string Seller { get; set; }
		public string ExtId { get; set; }
		public string Barcode { get; set; }
	}

	public class ChequeAttributeModel
	{
		public string Name { get; set; }
		public string Value { get; set; }
	}
}
