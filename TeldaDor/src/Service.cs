using System;
using System.IO;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.Common.ErrorReporter;
using TeldaDor.SdkManager.Mi;
using TeldaDor.ServicePart.Cheque.ChunkedSender;
using TeldaDor.ServicePart.Event;
using TeldaDor.ServicePart.Interactions.KKM;
using TeldaDor.ServicePart.Inventory;
using TeldaDor.ServicePart.Monitor;
using TeldaDor.ServicePart.Price;

namespace TeldaDor
{
    public class Service
    {
        /// <summary>
        /// Entry point of the core suite service implementation
        /// </summary>
        public void Start()
        {
            // Init logging system
            Log.Init();
            
            // Show version info
            if (VersionControl.IsDev)
                Log.Info("KKMServiceApp", "This is developer version - cheque emulation enabled");
            else if (VersionControl.IsDemo)
                Log.Info("KKMServiceApp", "This is demo version - muxer, monitor and encrypted credentials disabled");
            else
                Log.Info("KKMServiceApp", "Production version: " + VersionControl.GetAppVersion());

            // Init error reporter
            ErrorReporter.Init(InterfaceManager.Core.GetErrorReporterKey());
            

            // Write out data paths that are used by app 
            Log.Info("KKMServiceApp", "App directory: " + AppPaths.AppDirectory);
            Log.Info("KKMServiceApp", "Data directory: " + AppPaths.DataDirectory);
            

            // Check config file exists, ask to create it otherwise
            var configFile = AppPaths.ConfigFile;
            
            // With no config file, a default one is written and the process exits with code 0
            // whether or not that worked. The service never runs on a freshly generated config.
            if (!File.Exists(configFile))
            {                
                if (Config.Create(configFile))
                {
                    Log.Info("KKMServiceApp", "Generated new config file.");
                    InterfaceManager.Core.ShowMessageConfigCreated();
                }
                else
                {
                    Log.Fatal("KKMServiceApp", "Failed to generate config file :(");
                    InterfaceManager.Core.ShowMessageConfigCreationFailed();
                }
                Environment.Exit(0);
            }

            // Initialize config data from file
            // All loaded - we can use all paths
            try
            {
                // Everything below reads Config, so a read failure exits with code 0 before any of
                // it runs.
                Config.Init(configFile); // здесь конфиг
            }
            catch (Exception ex)
            {
                Log.Fatal("KKMServiceApp", "Failed to read config file: " + ex);
                InterfaceManager.Core.ShowMessageConfigReadFailed(ex);
                Environment.Exit(0);
            }

            // Runs after config load because the user info includes values such as PosId from the
            // config.
            ErrorReporter.UpdateUserInfo();
            Log.Info("KKMServiceApp", "Configured with PosId: " + Config.ServiceCredentials.PosId);

            // Let`s check if user configured terminal type to RDP, and service is running under RDP
            if (!string.IsNullOrEmpty(Config.KkmData.TerminalType))
            {
                // Only checked when TerminalType is set. Values other than RDP or Console
                // (case-insensitive) pass without a check. A mismatch exits with code 709.
                bool rdp = this.IsRdp();
                if ("RDP".Equals(Config.KkmData.TerminalType, StringComparison.OrdinalIgnoreCase))
                {
                    if (!rdp)
                    {
                        Log.Fatal("KKMServiceApp", "Service configured for RDP, but running under Console");
                        Environment.Exit(709);
                    }
                }
                else if ("Console".Equals(Config.KkmData.TerminalType, StringComparison.OrdinalIgnoreCase))
                {
                    if (rdp)
                    {
                        Log.Fatal("KKMServiceApp", "Service configured for Console, but running under RDP");
                        Environment.Exit(709);
                    }
                }
            }

            // Init "other" data from config model
            var _ = OtherDataModel.Instance;
            
            // Post-init starts only after the config and terminal-mode checks have passed.
            var post = new KkmServicePostInit();
            post.Start(false);

        }

        /// <summary>
        /// Stop service
        /// </summary>
        public void Stop()
        {
            // Monitoring, GUI, plugins and the device interactor stop before the queues are drained.
            if (MonitoringManager.CurrentMonitoring != null)
                MonitoringManager.CurrentMonitoring.Stop();

            if (InterfaceManager.GuiCreator != null) 
                InterfaceManager.GuiCreator.Shutdown();

            PluginManager.Instance.Stop();

            KkmManager.Instance.Stop();
            
            StopQueues();
        }

        /// <summary>
        /// Stopping all queues
        /// </summary>
        public static void StopQueues()
        {
            // The cheque and inventory senders exist only once credentials were set at start. Each
            // stop call gets 60000 ms (one minute), and they run one after another.
            if (ChunkedChequeSenderThread.Instance != null && ChunkedChequeSenderThread.Instance.IsRunning())
                // Stop trhead
                ChunkedChequeSenderThread.Instance.StopThread(true, 60000);

            EventSenderThread.Stop(true, 60000);

            PriceSenderThread.Stop(true, 60000);
            
            if (InventoryItemsSender.Instance != null)
                InventoryItemsSender.Instance.Stop(60000);
        }

        /// <summary>
        /// Detect if suite service running under terminal server
        /// </summary>
        /// <returns>true if under terminal server (RDP)</returns>
        private Boolean IsRdp()
        {
            // Three checks in turn; the first positive wins: the session API, then SESSIONNAME
            // starting with "RDP-" (e.g. "RDP-Tcp#3"), then a nonzero SM_REMOTESESSION. A missing
            // SESSIONNAME falls through as false.
            var result = InterfaceManager.Core.IsRdp();
            Log.Info("RDP", "Detect by TerminalServerSesssion: " + result);
            if (!result)
            {
                var sessionName = Environment.GetEnvironmentVariable("SESSIONNAME");
                if (sessionName != null)
                    result = sessionName.StartsWith("RDP-");
                Log.Info("RDP", "Detect by environment variable " + sessionName + ": " + result);
            }
            if (!result)
            {
                int remoteSession = Unmanaged.GetSystemMetrics(Unmanaged.SystemMetric.SM_REMOTESESSION);
                result = remoteSession != 0;
                Log.Info("RDP", "Detect by SystemMetrics: " + result);
            }
            return result;
        }
    }
}
