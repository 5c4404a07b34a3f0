using VelsaRo.SDK.Mi.Context;
using VelsaRo.SDK.Mi.Descriptor;

namespace VelsaRo.SDK.Mi.PluginInterfaces
{
	/// <summary>
	/// Checks and upgrades the stored descriptors of one extension.
	/// </summary>
	public interface IExtensionExportInterface
	{
		/// <returns>null when the descriptor is valid, the reason otherwise</returns>
		string ValidateJsonDescriptor(string jsonDescriptor);

		/// <returns>null when nothing changed, the migrated descriptor otherwise</returns>
		string MigrateJsonDescriptorIfNeeded(string jsonDescriptor);
	}

	/// <summary>
	/// A new-style extension; concrete types have a constructor (IContext, their descriptor type).
	/// </summary>
	public abstract class BaseExtension
	{
		protected IContext Context { get; private set; }
		protected BaseDescriptor Descriptor { get; private set; }

		protected BaseExtension(IContext context, BaseDescriptor descriptor)
		{
			Context = context;
			Descriptor = descriptor;
		}

		public abstract bool Init();
		public abstract bool Start();
		public abstract bool Stop();
	}
}
