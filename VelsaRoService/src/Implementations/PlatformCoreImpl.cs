/*
 * Supplies the platform core with answers for a process that has no desktop. Screen queries give
 * zero, RDP is reported as off, and message and error-reporter hooks do nothing. Screenshots
 * throw. Apart from the version string, every answer is a constant or is built from constants.
 */
using TeldaDor.Interfaces;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace VelsaRoService.Implementations
{
    internal class PlatformCoreImpl : IPlatformCore
    {
        #region Service specific

        public void InitOnStart()
        {
            
        }

        #endregion


        #region PlatformCore events RPC impl

        public string GetAppVersion()
        {
            var v = Assembly.GetExecutingAssembly().GetName().Version;
            return v.Major + "." + v.Minor + "." + v.Build;
        }

        public void SaveScreenshot(string path)
        {
            // Callers asking for a screenshot get NotSupportedException rather than a silent
            // no-op.
            throw new NotSupportedException("This is service, sorry!");
        }

        public bool IsRdp()
        {
            return false;
        }

        public int GetWorkingAreaWidth()
        {
            return 0;
        }

        public void RegisterErrorReporterForApp()
        {
        }

        public void UnregisterErrorReporterForApp()
        {
        }

        public void ShowMessageConfigCreated()
        {
        }

        public void ShowMessageConfigCreationFailed()
        {
        }

        public void ShowMessageConfigReadFailed(Exception e)
        {
        }



        public List<string> GetIntegrityCheckerList()
        {
            // A fresh empty list is returned on each call, so a caller can modify it without
            // affecting later calls.
            return new List<string>();
        }

        public string GetErrorReporterKey()
        {
            return "YOUR_ERROR_REPORTER_KEY";
        }

        public int[] GetCompleteDesktopSize()
        {
            // The order is width then height; both helpers return 0, so the result is [0, 0].
            return new[]
            {
                GetVirtualScreenWidth(),
                GetVirtualScreenHeight(),

            };
        }

        public bool IsUseNewMonitoring()
        {
            return true;
        }

        public int GetAuthType()
        {
            return 5;
        }

        public string GetMetricSuffix()
        {
            return "pos/kkmwpf";
        }

        public bool UseEventLog()
        {
            return true;
        }

        public bool AllowRestartWithoutWatcher()
        {
            return true;
        }

        public void Restart()
        {
            // Ends the process with exit code 1 instead of restarting in place, unlike the code 0
            // used by the service's other exits.
            Environment.Exit(1);
        }

        public Dictionary<string, object> GetExceptionCustomData()
        {
            // Null, not an empty dictionary, is returned when there is no custom exception data.
            return null;
        }

        #endregion

        #region


        private int GetVirtualScreenHeight()
        {
            return 0;
        }

        private int GetVirtualScreenWidth()
        {
            return 0;
        }

        private int GetVirtualScreenTop()
        {
            return 0;
        }

        private int GetVirtualScreenLeft()
        {
            return 0;
        }

        #endregion
    }
}
