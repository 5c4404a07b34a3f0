using System.Diagnostics;
using System.IO;
using TeldaDor.Common;
using VelsaRo.SDK.Mi.Context;
using NLog;
using NLog.Config;
using NLog.Targets;
using ILogger = VelsaRo.SDK.Mi.Context.ILogger;
using LoggingEventType = VelsaRo.SDK.Mi.Context.LoggingEventType;
using Logger = NLog.Logger;

namespace TeldaDor.SdkManager.Mi.Context
{
    /// <summary>
    /// Gives each plugin its own NLog factory writing to ext-{id}-{name}.log, kept apart from the
    /// main log configuration.
    /// </summary>
    public class NLogAdapter : ILogger
    {
        private readonly LogFactory _factory;

        public NLogAdapter(string name, int id)
        {
            LoggingConfiguration config = new LoggingConfiguration();

            var logFile = new FileTarget();
            config.AddTarget("file", logFile);


            logFile.FileName = Path.Combine(AppPaths.LogDirectory, "ext-" + id + "-" + name + ".log");
            logFile.Layout = "${longdate} [${logger}] ${message}";
            // "${date:...}" is left for NLog to expand, hence the plain concatenation after the
            // interpolated part.
            logFile.ArchiveFileName = Path.Combine(TeldaDor.Common.Log.ArchiveDirectory, 
                $"ext-{id}-{name}" + ".${date:format=yyyy-MM-dd}.log");
            logFile.ArchiveEvery = FileArchivePeriod.Day;
            // Daily rolling archives, keeping at most the number set in Log.ArchiveFiles.
            logFile.ArchiveNumbering = ArchiveNumberingMode.Rolling;
            logFile.MaxArchiveFiles = TeldaDor.Common.Log.ArchiveFiles;

            // Console output is added only when a debugger is attached.
            if (Debugger.IsAttached)
            {
                var logConsole = new ConsoleTarget();
                config.AddTarget("debug", logConsole);
                logConsole.Layout = "${longdate} [${logger}] ${message}";
                config.LoggingRules.Add(new LoggingRule("*", LogLevel.Debug, logConsole));
            }
                


            config.LoggingRules.Add(new LoggingRule("*", LogLevel.Debug, logFile));

            _factory = new LogFactory(config);
        }

        private static string GetClassName(object clazz)
        {
            // A string argument is used as the logger name itself; any other object uses its type
            // name. A null argument would throw here.
            return (clazz as string) ?? clazz.GetType().Name;
        }

        private Logger GetLogger(object clazz)
        {
            return _factory.GetLogger(GetClassName(clazz));
        }

        public void Log(LogEntry entry)
        {
            Logger logger = GetLogger(entry.Clazz);
            // Any severity other than Debug, Info, Warn or Error is logged as Fatal.
            if (entry.Severity == LoggingEventType.Debug)
                logger.Debug(entry.Exception, entry.Message);
            else if (entry.Severity == LoggingEventType.Info)
                logger.Info(entry.Exception, entry.Message);
            else if (entry.Severity == LoggingEventType.Warn)
                logger.Warn(entry.Exception, entry.Message);
            else if (entry.Severity == LoggingEventType.Error)
                logger.Error(entry.Exception, entry.Message);
            else
                logger.Fatal(entry.Exception, entry.Message);
        }
    }
}
