/*
 * Discovers extensions by scanning one folder for .dll files, loading each assembly and creating
 * an instance of every concrete type that implements IExtensionExportInterface. A missing folder
 * yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using VelsaRo.SDK.Mi.PluginInterfaces;

namespace TeldaDor.SdkManager.Mi
{
    public class PluginLoader
    {
        private readonly string _pluginPath;

        public PluginLoader(string pluginPath)
        {
            _pluginPath = pluginPath;
        }

        public List<IExtensionExportInterface> Load()
        {
            List<IExtensionExportInterface> extensions = new List<IExtensionExportInterface>();

            if (Directory.Exists(_pluginPath))
            {
                // Only files directly in the folder are scanned, not its subfolders.
                var pluginPathFiles = Directory.GetFiles(_pluginPath, "*.dll");
                var extensionExportType = typeof(IExtensionExportInterface);

                foreach (var file in pluginPathFiles)
                {
                    try
                    {
                        var assembly = Assembly.LoadFile(file);
                        var typesFromAssembly = assembly.GetTypes();

                        // Instances are created in the current AppDomain through each type's
                        // parameterless constructor. GetInterfaces includes inherited interfaces,
                        // so types that implement the interface indirectly are found too.
                        extensions.AddRange(
                            typesFromAssembly
                            .Where(type => !type.IsInterface && !type.IsAbstract)
                            .Where(type => type.GetInterfaces().Contains(extensionExportType))
                            .Select(type => (IExtensionExportInterface)Activator.CreateInstanceFrom(
                                AppDomain.CurrentDomain,
                                type.Assembly.ManifestModule.FullyQualifiedName,
                                type.FullName
                            ).Unwrap())
                        );
                    }
                    catch (Exception ex)
                    {
                        // If a type cannot be loaded or a constructor throws, the error is logged,
                        // the remaining types of that file are skipped and the scan moves on to
                        // the next file.
                        TeldaDor.Common.Log.Error("PluginLoader", "Failed to load plugin from " + file + ", reason: " + ex.Message);
                    }
                }
            }

            return extensions;
        }
    }
}
