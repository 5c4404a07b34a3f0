/*
 * Loads every .dll under the application's base directory, searched recursively, into the current
 * AppDomain unless a matching assembly is already loaded. Files that cannot be read or loaded are
 * logged and skipped, so one bad file does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TeldaDor.Common
{
    class LibPreloader
    {
        private static readonly string TAG = "LibPreloader";

        private static IEnumerable<string> GetBinFolders()
        {
            return new List<string>() { AppDomain.CurrentDomain.BaseDirectory };
        }

        public static void PreLoadDeployedAssemblies()
        {
            foreach (var folder in GetBinFolders())
            {
                PreLoadAssembliesFromPath(folder);
            }
        }

        //very, very hacky -- but it will work
        private static void PreLoadAssembliesFromPath(string p)
        {
            // SearchOption.AllDirectories includes every subfolder, not only the base directory
            // itself.
            var files = new DirectoryInfo(p).GetFiles("*.dll", SearchOption.AllDirectories);

            foreach (var file in files)
            {
                try
                {
                    var assemblyName = AssemblyName.GetAssemblyName(file.FullName);
                    // Compares the file's assembly name with each assembly already loaded; a match
                    // skips the load.
                    if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => AssemblyName.ReferenceMatchesDefinition(assemblyName, a.GetName())))
                    {
                        // Loads by name, so the runtime resolves it through its usual probing
                        // rather than from file.FullName.
                        Assembly.Load(assemblyName);
                    }

                    // Logged after a skipped load as well as a real one.
                    Log.Info(TAG, "Assembly loaded: " + file.FullName);
                }
                catch (Exception e)
                {
                    // A .dll that is not a managed assembly makes GetAssemblyName throw, and it is
                    // logged here and skipped.
                    Log.Error(TAG, "Load of assembly failed: " + e.Message);
                }
            }
        }
    }
}
