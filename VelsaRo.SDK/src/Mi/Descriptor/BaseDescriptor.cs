namespace VelsaRo.SDK.Mi.Descriptor
{
	/// <summary>
	/// Stored settings of one extension instance (LiteDB document); each extension derives its own.
	/// The two type strings are assembly-qualified names of the extension class and its export interface.
	/// </summary>
	public class BaseDescriptor
	{
		public int Id { get; set; }
		public string ShortName { get; set; }
		public bool LocalTsConvert { get; set; }
		public string ExtensionTypeString { get; set; }
		public string ExportInterfaceTypeString { get; set; }
	}
}
