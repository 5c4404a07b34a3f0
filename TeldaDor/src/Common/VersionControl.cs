/*
 * Reports the run mode and version. The dev and demo flags come from whether marker files exist,
 * and they are read once when the class is first used, so file changes take effect only after a
 * restart.
 */
using System.Diagnostics;
using System.IO;

namespace TeldaDor.Common
{
    public static class VersionControl
    {
        static readonly bool Dev = File.Exists(AppPaths.ModeDevFile);
        static readonly bool Demo = File.Exists(AppPaths.ModeDemoFile);

        public static bool IsDev
        {
            get { return Dev; }
        }

        public static bool IsDemo
        {
            get { return Demo; }
        }

        public static string GetAppVersion()
        {
            return InterfaceManager.Core.GetAppVersion();
        }

        public static bool IsSuite ()
        {
            // The match is exact and case-sensitive, without an extension.
            return Process.GetCurrentProcess().ProcessName.Equals("VelsaRo");
        }
    }
}
