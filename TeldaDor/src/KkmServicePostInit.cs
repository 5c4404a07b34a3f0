using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using TeldaDor.ServicePart.Monitor;
using TeldaDor.ServicePart.Monitor.Downloader;
using TeldaDor.ServicePart.Monitor.Services;
using TeldaDor.ServicePart.Monitor.Uploader;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.Common.Credentials;
using TeldaDor.ServicePart.Cheque.ChunkedSender;
using TeldaDor.ServicePart.Cheque.Saver;
using TeldaDor.ServicePart.Cheque.Sender;
using TeldaDor.ServicePart.Event;
using TeldaDor.ServicePart.Inventory;
using TeldaDor.ServicePart.Price;
using TeldaDor.ServicePart.Interactions.KKM;
using TeldaDor.ServicePart.Utils;
using TeldaDor.ServicePart.Interactions.WWW;
using TeldaDor.ServicePart.Models.Cheque;
using TeldaDor.ServicePart.Models.Server;
using TeldaDor.SdkManager;
using TeldaDor.SdkManager.Mi;

namespace TeldaDor
{
    /// <summary>
    /// Startup sequence run once on its own thread; OnThreadStart does all the work and the run
    /// loop never executes.
    /// </summary>
    public class KkmServicePostInit : BaseThread
    {
        private bool LoadMonitoring()
        {
            BaseAbstractMonitoring monitoring = MonitoringManager.CurrentMonitoring;

            if (!monitoring.CanRun()) return false;

            UploaderThreadSync.Instance.Start();
            DownloaderThreadSync.Instance.Start();
            StorageService.Instance.Start();

            monitoring.Start();
            return true;
        }

        protected override void OnThreadStart()
        {
            // Sets the stop flag before anything else, so the while loop in Start exits as soon as
            // this method returns.
            StopThread();

            InterfaceManager.Core.InitOnStart();

            try
            {
                if (Config.Proxy != null && Config.Proxy.IsProxyEnabled)
                {
                    Log.Info(this, "Found proxy setting. Enabled proxy: " + Config.Proxy.Url);
                    var proxy = new WebProxy(Config.Proxy.Url);
                    if (Config.Proxy.IsUserSet)
                    {
                        Log.Info(this, "Proxy user and password set: " + Config.Proxy.User);
                        proxy.Credentials = new NetworkCredential(Config.Proxy.User, Config.Proxy.Password);
                    }
                    WebRequest.DefaultWebProxy = proxy;
                }
                else
                {
                    // Without a configured proxy, keeps the system default proxy but authenticates
                    // it with the logged-on user's credentials.
                    var defaultProxy = WebRequest.DefaultWebProxy;
                    defaultProxy.Credentials = CredentialCache.DefaultCredentials;
                    WebRequest.DefaultWebProxy = defaultProxy;
                }
            }
            catch (Exception e)
            {
                Log.Error(this, "Failed to set proxy: " + e.Message);
            }

            // Disables the Expect: 100-continue handshake and caps concurrent connections per host
            // at 4.
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.DefaultConnectionLimit = 4;

            if (Config.KkmData.Type != KkmType.Interactor300)
                SdkLoader.Init();
            else
                Log.Info(this, "Interactor 300! Skip old SDK loading..");

            // Monitoring is started even without service credentials, so the agent can still be
            // configured remotely.
            bool monitoringStarted = LoadMonitoring();

            // Without service credentials nothing beyond monitoring is started.
            if (!Config.ServiceCredentials.Set)
            {
                if (!monitoringStarted)
                {
                    Log.Fatal(this, "This software even can't be configured!");
                }
                else
                {
                    Log.Info(this, "Loaded only monitoring, to configure this software");
                }
                return;
            }

            OriginalFileBackuper.DeleteBackupsDir();

            FormatUtils.InitSerializers();

            new EventSenderThread(Path.Combine(AppPaths.DataDirectory, "event_queue"));

            new PriceSenderThread(Path.Combine(AppPaths.DataDirectory, "price_queue"));

            new InventoryItemsSender(Path.Combine(AppPaths.DataDirectory, "inventory_queue"), 100, 3000);

            // Workers are not started here; they start only after a POS profile is obtained,
            // because the pre-send action reads OtherDataModel.Instance.PosProfile.
            ChunkedChequeSenderThread.Init(Path.Combine(AppPaths.DataDirectory, "chuncked_queue"),  maxChequesPerChunk: 100, chequeDelayThreshold: 500, sendWorkersNo: 4, sendAfterFailDelay: 5000);
            ChunkedChequeSenderThread.Instance.Start(true);
            // When the POS external id maps to a known POS id, the cheque number is regenerated
            // from the original timestamp (or the timestamp when OrigTimestamp is 0), the amount
            // and the mapped id.
            ChunkedChequeSenderThread.Instance.SetChequePreSendAction(cheque =>
            {
                if (cheque.CoreNormalizedModel != null && !string.IsNullOrEmpty(cheque.CoreNormalizedModel.PosExtId))
                {
                    string posMapResult = OtherDataModel.Instance.PosProfile.GetPosIdFromPosMap(
                        cheque.CoreNormalizedModel.PosExtId);
                    if (!string.IsNullOrEmpty(posMapResult))
                    {
                        CoreNormalizedChequeModel normalizedCheque = cheque.CoreNormalizedModel;
                        string oldNumber = normalizedCheque.Number;
                        cheque.CoreNormalizedModel.Number = CoreNormalizedChequeModel.GenerateNumber(
                            normalizedCheque.OrigTimestamp == 0 ? normalizedCheque.Timestamp : normalizedCheque.OrigTimestamp,
                            normalizedCheque.Amount,
                            posMapResult);
                        Log.Info(this, "Change id from " + oldNumber + " to " + normalizedCheque.Number);
                    }
                }
            });
            // Runs after a cheque is sent: stores it locally unless storage is disabled, and
            // forwards it to the GUI only when GUI credentials are set.
            ChunkedChequeSenderThread.Instance.SetChequePostSendAction(cheque =>
            {
                if (!Config.KkmData.StoreDisabled)
                {
                    ChequeSaver.Instance.StoreCheque(cheque);
                }
                if(Config.GuiCredentials.Set) InterfaceManager.DataExchanger.SendToGuiChequeCaptured(cheque);
            });
            if (!Config.KkmData.StoreDisabled)
            {
                ChequeSaver.Instance.Start();
            }
            // Parsed cheques are queued from here on, even though sending waits for the profile.
            GenericChequeNotificationSender.AddChequeParsedListener(ChunkedChequeSenderThread.Instance.Add);

            if (Config.KkmData.Type == KkmType.Interactor300)
                Log.Info(this, "Interactor 300! Only MI interacotrs will be started if configured.");
            else
                KkmManager.Instance.Start();

            CertManager.Install();

            Log.Info(this, "Requesting POS profile...");

            // Blocks startup until a profile arrives; retry delays step through 0, 5 s, 30 s, 1
            // min, 5 min and 10 min.
            var posProfileRequest = new PosProfileWwwRequest();
            PosProfileResponseModel profile = null;
            var counter = new RequestIntervalCounter(
                new System.Collections.Generic.List<ulong> { 0, 5000, 30000, 60000, 300000, 600000 },
                500
            );
            while (profile == null)
            {
                if (!counter.RequestAllowed())
                {
                    counter.WaitIfNeed();
                }
                else
                {
                    posProfileRequest.UpdateStartTime();
                    SyncRequestResult requestResult = posProfileRequest.Execute();
                    if (requestResult.Error == WwwRequestErrorType.OK)
                    {
                        profile = (PosProfileResponseModel) requestResult.Data;
                        PosProfileResponseModel oldProfile = OtherDataModel.Instance.PosProfile;

                        Config.SetPosProfile(profile);
                        OtherDataModel.Instance.SetPosProfile(profile);
                        // Stores the server's public key only when none is saved locally, so an
                        // existing key is never overwritten.
                        if (string.IsNullOrEmpty(Config.ServiceCredentials.PosPublicKey) && !string.IsNullOrEmpty(profile.PublicKey))
                        {
                            Log.Info("Config", "Actual profile can be updated with public key");
                            Config.ServiceCredentials.PosPublicKey = profile.PublicKey;
                            Config.ServiceCredentials.Save();
                        }

                        // The argument tells SavePosProfile whether the driver id changed from the
                        // previous profile.
                        OtherDataModel.Instance.SavePosProfile(oldProfile.DriverId != profile.DriverId);
                    }
                    else
                    {
                        // Unknown terminal and invalid signature end startup for good; the status
                        // is changed only if it was still Valid, so an earlier status is kept.
                        if (requestResult.Error == BaseWwwRequest.ServerUnknownTerminal)
                        {
                            if (Config.ServiceCredentials.CredentialsStatus == CredentialStatus.Valid)
                            {
                                Config.ServiceCredentials.CredentialsStatus = CredentialStatus.UnknownTerminal;
                            }
                            Log.Fatal(this, "Whoops, look like this terminal is unknown. Bye!");
                            return;
                        }
                        if (requestResult.Error == BaseWwwRequest.ServerInvalidSignature)
                        {
                            if (Config.ServiceCredentials.CredentialsStatus == CredentialStatus.Valid)
                            {
                                Config.ServiceCredentials.CredentialsStatus = CredentialStatus.InvalidSignature;
                            }
                            Log.Fatal(this, "Whoops, looks like invalid secret. Bye!");
                            return;
                        }
                        if (requestResult.Error == BaseWwwRequest.ServerBlockedTerminal)
                        {
                            if (Config.ServiceCredentials.CredentialsStatus == CredentialStatus.Valid)
                            {
                                Config.ServiceCredentials.CredentialsStatus = CredentialStatus.BlockedTerminal;
                            }
                            Log.Fatal(this, "Whoops, look like this terminal is blocked. Retry in 15 minutes!");
                            // A blocked terminal waits 15 minutes, then the result is reported as
                            // a success so the retry schedule does not grow.
                            Sleep(900000);
                            counter.ReportRequestResult(true);
                        }
                        else
                        {
                            counter.ReportRequestResult(false);
                            Log.Error(this, "Error while requesting POS profile: " + requestResult.Error + ", will retry in " + counter.MsecRemain() + " ms");
                        }
                    }
                }
            }

            // Starting profile update thread.
            // If the planned update fails, the application is restarted.
            new ProfileUpdater().Start();

            // Safe to send cheques now that the profile used by the pre-send action is set.
            ChunkedChequeSenderThread.Instance.StartWorkers();

            // Plugins start:
            DbInstanceFactory.Init(AppPaths.DataDirectory);
            // Load descriptor db

            using (var dbInstanceManager = DbInstanceFactory.GetDescriptorDbManager())
            {
                // The descriptor database is disposed once the plugin manager is initialised;
                // Start runs after it is closed.
                SdkManager.Mi.PluginManager.Instance.Init(new DescriptorDao(dbInstanceManager.Db));
            }
            
            SdkManager.Mi.PluginManager.Instance.Start();

            OtherDataModel.Instance.StartTimeChecker();

            Log.Info(this, "Service part loaded, checking GUI...");

            // Demo builds always try the GUI, whatever the profile says.
            if (OtherDataModel.Instance.PosProfile.IsWithGui || VersionControl.IsDemo)
            {
                if (Config.GuiCredentials.Set)
                {
                    Log.Info(this, "Service works with GUI, starting!");
                    if (!VersionControl.IsDemo)
                    {
                        System.Timers.Timer screenLogTimer = new System.Timers.Timer();
                        screenLogTimer.Elapsed += (sender, e) => 
                        {
                            StorageService.MakeJsLog();
                        };
                        // Makes a JS log once an hour (60000 ms × 60).
                        screenLogTimer.Interval = 60000 * 60;
                        screenLogTimer.Start();
                    }
                    InterfaceManager.GuiCreator.Start();
                    InterfaceManager.GuiCreator.EnableKeyboardHook();
                }
                else
                {
                    InterfaceManager.GuiCreator.DisableKeyboardHook();
                    Log.Error(this, "Service set to work with GUI, but credentials for gui is not set.");
                }
            }
            else
            {
                InterfaceManager.GuiCreator.DisableKeyboardHook();
                Log.Info(this, "Service works without GUI");
            }
        }

        protected override void OnThreadRun()
        {

        }

        protected override void OnThreadStop()
        {

        }
    }
}
