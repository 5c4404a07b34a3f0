/*
 * Loads SDK plugins from the directory that holds the running assembly, then logs the loaded
 * plugins; Init is the only entry point.
 */
using System;
using System.IO;
using System.Reflection;
using TeldaDor.Common;

namespace TeldaDor.SdkManager
{
    /// <summary>
    /// Wrapper for SDK 
    /// </summary>
    class SdkLoader
    {
        /// <summary>
        /// Executable directory
        /// </summary>
        private static String AssemblyDirectory
        {
            get
            {
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                var uri = new UriBuilder(codeBase);
                // The code base is a file URI, so its path is unescaped (for example %20 back to a
                // space) before the directory is taken.
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        public static void Init()
        {
            PluginManager.Init(AssemblyDirectory);
            Log.Info("SdkLoader", "SDK loaded, plugins: " + string.Join(", ", PluginManager.PluginInfos));
        }
    }
}
