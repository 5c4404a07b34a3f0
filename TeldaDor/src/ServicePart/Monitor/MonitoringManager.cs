using TeldaDor.Common.Configuration;

namespace TeldaDor.ServicePart.Monitor {
	/// <summary>
	/// Holds the process's monitoring client. It is created on first use once the config has
	/// loaded its [monitor] section, and stays null before that.
	/// </summary>
	public static class MonitoringManager {
		private static readonly object SyncRoot = new object();
		private static BaseAbstractMonitoring _currentMonitoring;

		public static BaseAbstractMonitoring CurrentMonitoring {
			get {
				lock (SyncRoot) {
					if (_currentMonitoring == null && Config.Monitor != null)
						_currentMonitoring = new MonitoringTinySio(false, Config.KkmData.MonitorUrl);
					return _currentMonitoring;
				}
			}
		}
	}
}
