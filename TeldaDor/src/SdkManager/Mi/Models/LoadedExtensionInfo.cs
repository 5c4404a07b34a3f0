/*
 * Pairs a created extension with its descriptor and tracks whether it is running. Start and Stop
 * share one lock, so calls made through this object never overlap.
 */
using VelsaRo.SDK.Mi.Descriptor;
using VelsaRo.SDK.Mi.PluginInterfaces;

namespace TeldaDor.SdkManager.Mi.Models
{
	public class LoadedExtensionInfo
	{
		public BaseExtension ExtensionInstance { get; private set; }
		public BaseDescriptor Descriptor { get; private set; }
		public bool IsRunning { get; private set; }
		private readonly object _startStopLock = new object();

		public LoadedExtensionInfo(BaseExtension extensionInstance, BaseDescriptor descriptor)
		{
			ExtensionInstance = extensionInstance;
			Descriptor = descriptor;
		}

		public bool Start()
		{
			TeldaDor.Common.Log.Info(this, "Start of extension " + Descriptor.Id + " requested");
			lock (_startStopLock)
			{
				// A repeated Start returns true without calling the extension again, and Stop does
				// the same when already stopped.
				if (IsRunning)
				{
					TeldaDor.Common.Log.Warn(this, "Extension " + Descriptor.Id + " already started");
					return true;
				}
				var result = ExtensionInstance.Start();
				IsRunning = result;
				return result;
			}
		}

		public bool Stop()
		{
			TeldaDor.Common.Log.Info(this, "Stop of extension " + Descriptor.Id + " requested");
			lock (_startStopLock)
			{
				if (!IsRunning)
				{
					TeldaDor.Common.Log.Warn(this, "Extension " + Descriptor.Id + " already stopped");
					return true;
				}
				var result = ExtensionInstance.Stop();
				// If the extension's Stop returns false, IsRunning stays true so that a later Stop
				// tries again.
				IsRunning = !result;
				return result;
			}
		}
	}
}
