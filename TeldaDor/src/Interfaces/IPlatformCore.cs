/*
 * Platform services the shared code depends on: startup initialisation, app version, screenshots,
 * remote-session detection, screen geometry, error reporter registration and its key, config
 * messages, the integrity check list, monitoring and auth settings, event log use and restarting.
 */
using System;
using System.Collections.Generic;

namespace TeldaDor.Interfaces {
    public interface IPlatformCore {
        void InitOnStart();
        String GetAppVersion();
        void SaveScreenshot(String path);
        Boolean IsRdp();
        int GetWorkingAreaWidth();
        void RegisterErrorReporterForApp();
        void UnregisterErrorReporterForApp();
        void ShowMessageConfigCreated();
        void ShowMessageConfigCreationFailed();
        void ShowMessageConfigReadFailed(Exception e);
        List<String> GetIntegrityCheckerList();
        String GetErrorReporterKey();
        int[] GetCompleteDesktopSize();
        bool IsUseNewMonitoring();
        int GetAuthType();
        string GetMetricSuffix();
        bool UseEventLog();
        bool AllowRestartWithoutWatcher();
        void Restart();
        Dictionary<string,object> GetExceptionCustomData();
    }
}
