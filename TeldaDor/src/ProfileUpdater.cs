using System;
using TeldaDor.Common.Configuration;
using TeldaDor.ServicePart.Interactions.WWW;
using TeldaDor.ServicePart.Models.Server;
using TeldaDor.ServicePart.Utils;

namespace TeldaDor
{
    /// <summary>
    /// Every 10 minutes, checks whether the daily request time 00:00 fell within the sleep that
    /// just ended; if so, refreshes the profile and restarts the app on failure.
    /// </summary>
    class ProfileUpdater : BaseThread
    {
        private static readonly int REQUEST_TIME_HOURS = 0;
        private static readonly int REQUEST_TIME_MINUTES = 0;
        private static readonly int SLEEP_TIME = 600000;

        public ProfileUpdater()
        {
            Common.Log.Info(this, "ProfileUpdater loaded");
        }

        protected override void OnThreadStart()
        {
            // do nothing
        }

        protected override void OnThreadRun()
        {
            DateTime startTimeInterval = DateTime.Now;
            Sleep(SLEEP_TIME);
            DateTime endTimeInterval = DateTime.Now;

            DateTime now = DateTime.Now;
            // Example: sleeping from 23:55 to 00:05 catches the 00:00 of the new day, because
            // requestTime is built from the date after waking.
            DateTime requestTime = new DateTime(now.Year, now.Month, now.Day, REQUEST_TIME_HOURS, REQUEST_TIME_MINUTES, 0);
            // Strict comparisons: an interval boundary landing exactly on 00:00 is skipped that
            // day.
            if (requestTime > startTimeInterval && requestTime < endTimeInterval)
            {
                Common.Log.Info(this, "Update time detected: " + requestTime + " in range " + startTimeInterval + " - " + endTimeInterval);
                bool updated = Update();
                if (! updated)
                {
                    Common.Log.Fatal(this, "Update failed, let's stop thread and restart");
                    // Stops the loop before restarting so no further runs start.
                    StopThread();
                    Common.Restarter.RestartApp("Profile update failed");
                }
                else
                {
                    Common.Log.Info(this, "Profile updated by timer");
                }
            }
            else
            {
                Common.Log.Info(this, "No time for update: " + requestTime);
            }
        }

        protected override void OnThreadStop()
        {
            // do nothing
        }

        /// <summary>
        /// Retries with backoff until success; it returns false only for unknown, invalid-signature
        /// or blocked terminals, so other errors retry indefinitely.
        /// </summary>
        private bool Update()
        {
            var posProfileRequest = new PosProfileWwwRequest();
            var counter = new RequestIntervalCounter(
                new System.Collections.Generic.List<ulong> { 0, 5000, 30000, 60000, 300000, 600000 },
                500
            );
            while (true)
            {
                if (! counter.RequestAllowed())
                {
                    counter.WaitIfNeed();
                }
                else
                {
                    posProfileRequest.UpdateStartTime();
                    SyncRequestResult requestResult = posProfileRequest.Execute();
                    if (requestResult.Error == WwwRequestErrorType.OK)
                    {
                        PosProfileResponseModel profile = (PosProfileResponseModel) requestResult.Data;
                        PosProfileResponseModel oldProfile = OtherDataModel.Instance.PosProfile;

                        Config.SetPosProfile(profile);
                        OtherDataModel.Instance.SetPosProfile(profile);

                        // The argument tells SavePosProfile whether the driver id changed.
                        OtherDataModel.Instance.SavePosProfile(oldProfile.DriverId != profile.DriverId);

                        return true;
                    }

                    if (requestResult.Error == BaseWwwRequest.ServerUnknownTerminal)
                    {
                        Common.Log.Fatal(this, "Whoops, look like this terminal is unknown. Bye!");
                        return false;
                    }
                    if (requestResult.Error == BaseWwwRequest.ServerInvalidSignature)
                    {
                        Common.Log.Fatal(this, "Whoops, looks like invalid secret. Bye!");
                        return false;
                    }
                    if (requestResult.Error == BaseWwwRequest.ServerBlockedTerminal)
                    {
                        Common.Log.Fatal(this, "Whoops, look like this terminal is blocked. Bye, anyway.");
                        return false;
                    }

                    counter.ReportRequestResult(false);
                    Common.Log.Fatal(this, "Error while requesting POS profile: " + requestResult.Error + ", will retry in " + counter.MsecRemain() + " ms");
                }
            }
        }
    }
}
