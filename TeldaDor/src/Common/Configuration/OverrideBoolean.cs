using System;

namespace TeldaDor.Common.Configuration
{
	/// <summary>
	/// Boolean type that can be set or not
	/// </summary>
	public class OverrideBoolean
	{
		/// <summary>
		/// Flag indicating that value is set
		/// </summary>
		public bool IsSet { get; set; }

		/// <summary>
		/// Actual value, setup only when value is set
		/// </summary>
		public bool Value { get; set; }
	}
}
