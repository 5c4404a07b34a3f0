/*
 * Logs the reason, stops the service queues, and then asks the core to restart the application.
 */
using System;

using TeldaDor.Common;

namespace TeldaDor.Common
{
    static class Restarter
    {
        public static void RestartApp(String reason)
        {
            Log.Info("Restarter", "Restarting app because of: " + reason);
            Service.StopQueues();
            InterfaceManager.Core.Restart();
        }
    }
}
