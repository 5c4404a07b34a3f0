/*
 * Holds service constants: the loyalty service host, plus timeouts and intervals whose units are
 * in their names.
 */
using TeldaDor.Common.Configuration;

namespace TeldaDor.ServicePart
{
	internal static class Constants
	{
	    private static string _giftomanUrl = "www.loyalty-service.example";

	    /// <summary>
	    /// Returns the same host whether or not service credentials are set.
	    /// </summary>
	    public static string GetGiftomanUrl()
	    {
            if (Config.ServiceCredentials != null && Config.ServiceCredentials.Set)
                return _giftomanUrl;

            return _giftomanUrl;
        }
		
		public static readonly int MonitorConnectionPingTimeSeconds = 60;
		public static readonly int KioskRequestTimeoutSeconds = 5;
		public static readonly double ResendServiceIntervalSeconds = 0.5;
		public static readonly int WwwRequestTimeoutSeconds = 7;
	}
}
