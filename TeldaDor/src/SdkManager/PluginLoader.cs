/*
 * Finds plugin DLLs in a folder, loads them into the current application domain and creates one
 * instance of every concrete type implementing IGiftomanPlugin. Each instance gets a fresh
 * PluginContext with its own logger, config, event sink and registration service before it is
 * returned to PluginManager. Failures are logged and skip only the file or type concerned, so one
 * broken plugin does not stop the others from loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TeldaDor.Common;
using TeldaDor.SdkManager.Implementations;
using TeldaDor.SdkManager.Models;
using VelsaRo.SDK;

namespace TeldaDor.SdkManager
{
    class PluginLoader
    {
        class FileAssemblies
        {
            public Assembly Assembly { get; private set; }
            public string File { get; private set; }

            public FileAssemblies(Assembly assembly, string file)
            {
                Assembly = assembly;
                File = file;
            }
        }
        /// <summary>
        /// Returns null when the folder is missing, and an empty list when it exists but yields no
        /// plugins. PluginManager treats both as nothing found.
        /// </summary>
        public static List<PluginInfo> LoadPlugins(string path)
        {
            if (!Directory.Exists(path))
                return null;

            // Only files matching VelsaRo.Plugin.*.dll are scanned.
            var files = Directory.GetFiles(path, "VelsaRo.Plugin.*.dll");

            // All files are loaded first and their types scanned second, so a file that fails to
            // load is dropped before any of its types are looked at.
            List<FileAssemblies> assemblies = new List<FileAssemblies>(files.Length);
            foreach (var file in files)
            {
                try
                {
                    var assembly = Assembly.LoadFile(file);
                    assemblies.Add(new FileAssemblies(assembly, file));
                }
                catch (Exception e)
                {
                    Log.Error(nameof(PluginLoader), "Failed to load plugin from " + file + ", reason: " + e.Message);
                }
            }

            Type pluginInterfaceType = typeof(IGiftomanPlugin);

            List<PluginInfo> result = new List<PluginInfo>();
            foreach (var fileAssemblies in assemblies)
            {
                try
                {
                    if (fileAssemblies.Assembly == null)
                        continue;
                    // GetTypes throws ReflectionTypeLoadException when some types cannot be
                    // loaded, for example because a dependency is missing. The catch below then
                    // logs each loader exception and its inner exception, and the rest of that
                    // assembly is skipped.
                    Type[] types = fileAssemblies.Assembly.GetTypes();
                    foreach (Type type in types)
                    {
                        if (type.IsInterface || type.IsAbstract)
                        {
                            continue;
                        }
                        if (!type.GetInterfaces().Contains(pluginInterfaceType))
                        {
                            continue;
                        }

                        // Create returns a null plugin instead of throwing when instantiation
                        // fails, so such types are skipped here.
                        var pluginData = Create(fileAssemblies.File, type);
                        if (pluginData.Plugin == null)
                        {
                            continue;
                        }

                        result.Add(new PluginInfo(fileAssemblies.File, pluginData.Plugin, pluginData.Logger));
                    }
                }
                catch (Exception e)
                {
                    Log.Error(nameof(PluginLoader), "Failed to create plugin instance from " + fileAssemblies.File + ", reason: " + e.Message);
                    var reflectionEx = e as ReflectionTypeLoadException;
                    if (reflectionEx != null)
                    {
                        foreach (var loaderException in reflectionEx.LoaderExceptions)
                        {
                            Log.Error(nameof(PluginLoader), "LoaderException:" + loaderException.Message);
                            if (loaderException.InnerException != null)
                                Log.Error(nameof(PluginLoader), "LoaderInnerException:" + loaderException.InnerException.Message);
                        }
                    }
                }
            }
            return result;
        }

        class PluginData
        {
            public IGiftomanPlugin Plugin { get; private set; }
            public ILog Logger { get; private set; }

            public PluginData(IGiftomanPlugin plugin, ILog logger)
            {
                Plugin = plugin;
                Logger = logger;
            }
        }
        private static PluginData Create(string pathToFile, Type type)
        {
            // Every plugin type from the same file logs under the file name:
            // VelsaRo.Plugin.Foo.dll gives logger VelsaRo.Plugin.Foo and the file
            // plugin-VelsaRo.Plugin.Foo.log. The temporary logger is used only to report a failed
            // creation.
            var loggerName = Path.GetFileNameWithoutExtension(pathToFile);
            ILog tempLog = new LogImpl(loggerName);
            try
            {
                IGiftomanPlugin plugin = (IGiftomanPlugin)AppDomain.CurrentDomain.CreateInstanceFromAndUnwrap(type.Assembly.ManifestModule.FullyQualifiedName, type.FullName);
                plugin.Context = CreateNewContext(loggerName, type.FullName);

                return new PluginData(plugin, plugin.Context.Log);
            }
            catch (Exception e)
            {
                tempLog.ErrorFormat("PluginLoader", "Failed to load {0} because of {1}", pathToFile, e.Message);
                return new PluginData(null, tempLog);
            }
        }

        /// <summary>
        /// The registration service and the context refer to each other, so Context is assigned
        /// after the context is built. The type's full name becomes the plugin name, which
        /// AppConfigImpl shortens: VelsaRo.Plugin.Foo.Main gives the data folder Foo.Main.
        /// </summary>
        public static PluginContext CreateNewContext(string loggerName, string pluginName)
        {
            ILog log = new LogImpl(loggerName);
            RegistrationServiceImpl rs = new RegistrationServiceImpl(AppDomain.CurrentDomain, log, pluginName);
            PluginContext ctx = new PluginContext(log, new AppConfigImpl(pluginName), new PluginEventsImpl(), rs, new WebApiImpl(), new HelperImpl());
            rs.Context = ctx;
            return ctx;
        }


        private static void domain_FirstChanceException(object sender, System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs e)
        {
            Log.Fatal(nameof(PluginLoader), "First change exception: " + sender);
        }

        private static void domain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.Fatal(nameof(PluginLoader), "Domain exception: " + sender + " - " + e.ExceptionObject);
        }
    }
}
