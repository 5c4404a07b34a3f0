/*
 * Wraps NLog in a static logging facade with two separate configurations. Init clears old
 * archives, starts a daily cleanup timer and installs the global configuration. That configuration
 * writes to a daily-archived service log file, to the console when a debugger is attached, and
 * optionally sends fatal messages to the Windows event log. Debug, Info, Warn, Error and Fatal
 * name their logger from a string or from the caller's type. JsEvent and JsMetric write to a
 * separate JS event file through a lazily created private LogFactory, with timestamps shifted by a
 * configured millisecond delta. UpdateMaxFileSize, UpdateLogLevels and Disable act on
 * LogManager.Configuration, so Init or InitDebug must run first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Timers;
using System.Collections.Generic;
using System.Linq;
using TeldaDor.Common.Configuration;

using TeldaDor.ServicePart.Utils;

using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Time;

using LogLevel = TeldaDor.Common.Configuration.LogsDataModel.LogLevel;
using LogFactory = NLog.LogFactory;

namespace TeldaDor.Common
{
	public static class Log
	{
		/// <summary>
		/// Kept apart from LogManager, so Disable, UpdateLogLevels and UpdateMaxFileSize never
		/// affect JS event logging.
		/// </summary>
		private static LogFactory _jsLogFactory;
		private static readonly object JsLogFactoryLock = new object();
		/// <summary>
		/// Assigned only inside CreateJsLoggingConfiguration, so it stays null until
		/// GetJsLogFactory has run once.
		/// </summary>
		private static TimeSource _jsEventTimeSource;

		public static readonly string ArchiveDirectory = Path.Combine(AppPaths.LogDirectory, "archive");
		/// <summary>
		/// Used twice: as the archive count kept by the file target, and in ClearOldFiles as an age
		/// limit of ArchiveFiles + 1 = 8 days.
		/// </summary>
		public static readonly int ArchiveFiles = 7;
		private static readonly string LoggerJsEventsName = "JSEvents";

		public static readonly string LOG_FILE_NAME_SERVICE = "kkmgmservice.log";
		public static readonly string LOG_FILE_NAME_WATCHER = "kkmgmwatcher.log";
		public static readonly string LOG_FILE_NAME_JSEVENTS = "kkmgmjseventlog.log";

		/// <summary>
		/// The attribute registers this time source with NLog under the given name. In this class
		/// it is only read directly, for JS event timestamps.
		/// </summary>
		[TimeSource("TimeZoneWithDelta")]
        class TimeZoneWithDelta : CachedTimeSource
        {
            /// <summary>
            /// The cached base class refreshes its value from here. For example, a Delta of 1500
            /// makes every stamp 1.5 seconds later than the local clock.
            /// </summary>
            protected override DateTime FreshTime { get { return DateTime.Now.AddMilliseconds(OtherDataModel.Instance.PosProfile.Delta); } }

            /// <summary>
            /// Adds the same delta to a system time and then converts the result to local time.
            /// </summary>
            public override DateTime FromSystemTime(DateTime systemTime)
            {
                return systemTime.AddMilliseconds(OtherDataModel.Instance.PosProfile.Delta).ToLocalTime();
            }
        }

        public static void Init()
        {
            // Runs once now, because the timer's first tick comes a full day later.
            ClearOldFiles();
            // 1000*60*60*24 = 86,400,000 ms, so ClearOldFiles runs every 24 hours after Init.
            var deleteTimer = new Timer(1000*60*60*24);
            deleteTimer.Elapsed += deleteTimer_Elapsed;
            deleteTimer.Enabled = true;
            // Replacing LogManager.Configuration applies the new rules to loggers that already
            // exist.
            LogManager.Configuration = CreateGlobalConfiguration();
        }

	    /// <summary>
	    /// Alternative to Init that sends Debug and higher only to an attached debugger. It defines
	    /// no "file" target, so UpdateMaxFileSize then returns without change and UpdateLogLevels
	    /// finds no rule to change.
	    /// </summary>
	    public static void InitDebug()
        {
            var debugConfiguration = new LoggingConfiguration();

            var debugTarget = new DebuggerTarget();
            debugConfiguration.AddTarget("debug", debugTarget);
            debugTarget.Layout = "${longdate} [${logger}] ${message}";
            var debugLogRule = new LoggingRule("*", NLog.LogLevel.Debug, debugTarget);
            debugConfiguration.LoggingRules.Add(debugLogRule);

            LogManager.Configuration = debugConfiguration;
        }

        private static LoggingConfiguration CreateGlobalConfiguration()
        {
            var configuration = new LoggingConfiguration();

            // Registered under the name "file", which UpdateMaxFileSize and UpdateLogLevels look
            // up. Each day the current file moves to the archive folder with the date in its name,
            // and at most ArchiveFiles archives are kept.
            FileTarget fileTarget = new FileTarget {
                ConcurrentWrites = false,
                FileName = Path.Combine(AppPaths.LogDirectory, LOG_FILE_NAME_SERVICE),
                Layout = "${longdate} [${logger}] ${message}",
                ArchiveFileName = Path.Combine(ArchiveDirectory, "kkmgmservice.${date:format=yyyy-MM-dd}.log"),
                ArchiveEvery = FileArchivePeriod.Day,
                ArchiveNumbering = ArchiveNumberingMode.Date,
                MaxArchiveFiles = ArchiveFiles
            };
            configuration.AddTarget("file", fileTarget);

            // Console output is added only when a debugger is attached at the moment the
            // configuration is built.
            if (Debugger.IsAttached)
            {
                var debugTarget = new ConsoleTarget();
                configuration.AddTarget("debug", debugTarget);
                debugTarget.Layout = "${longdate} [${logger}] ${message}";
                var debugLogRule = new LoggingRule("*", NLog.LogLevel.Debug, debugTarget);
                configuration.LoggingRules.Add(debugLogRule);
            }

            var fileLogRule = new LoggingRule("*", NLog.LogLevel.Debug, fileTarget);
            configuration.LoggingRules.Add(fileLogRule);

            // If building the event log target throws, the exception is swallowed and the
            // configuration is returned without it.
            if (InterfaceManager.Core.UseEventLog())
            {
                try
                {
                    EventLogTarget eventLogTarget = new EventLogTarget {
                        Layout = "${message}",
                        Name = "VelsaRoService",
                        MachineName = ".",
                        Source = "VelsaRoService",
                        Log = "Application"
                    };
                    // Only Fatal messages reach the Application event log; lower levels go only to
                    // the file and console.
                    var eventLogRule = new LoggingRule("*", NLog.LogLevel.Fatal, eventLogTarget);
                    configuration.LoggingRules.Add(eventLogRule);
                }
                catch (Exception)
                {
                }
            }

            return configuration;
        }

        public static void UpdateMaxFileSize (long sizeInBytes)
        {
            // Adds size-based archiving on top of the daily one. For example, 10485760 rolls the
            // file over once it passes 10 MB.
            FileTarget target = (FileTarget) LogManager.Configuration.FindTargetByName("file");
            if (target == null) return;
            target.ArchiveAboveSize = sizeInBytes;
        }

	    public static void UpdateLogLevels(List<LogLevel> allowedLevels)
	    {
            FileTarget target = (FileTarget) LogManager.Configuration.FindTargetByName("file");

	        // Only rules that write to the "file" target change; the console rule keeps Debug and
	        // up. Each of the five levels is switched on or off separately. For example, {Warn,
	        // Error} leaves only those two, and an empty list silences the file.
	        foreach (var rule in LogManager.Configuration.LoggingRules)
	        {
                if (!rule.Targets.Contains(target)) continue;
	            if (allowedLevels.Contains(LogLevel.Debug)) rule.EnableLoggingForLevel(NLog.LogLevel.Debug); else rule.DisableLoggingForLevel(NLog.LogLevel.Debug);
                if (allowedLevels.Contains(LogLevel.Info)) rule.EnableLoggingForLevel(NLog.LogLevel.Info); else rule.DisableLoggingForLevel(NLog.LogLevel.Info);
                if (allowedLevels.Contains(LogLevel.Warn)) rule.EnableLoggingForLevel(NLog.LogLevel.Warn); else rule.DisableLoggingForLevel(NLog.LogLevel.Warn);
                if (allowedLevels.Contains(LogLevel.Error)) rule.EnableLoggingForLevel(NLog.LogLevel.Error); else rule.DisableLoggingForLevel(NLog.LogLevel.Error);
                if (allowedLevels.Contains(LogLevel.Fatal)) rule.EnableLoggingForLevel(NLog.LogLevel.Fatal); else rule.DisableLoggingForLevel(NLog.LogLevel.Fatal);
	        }
	        // Without this, loggers already handed out keep their old level filters.
	        LogManager.ReconfigExistingLoggers();
	    }


        private static LoggingConfiguration CreateJsLoggingConfiguration()
        {
            var config = new LoggingConfiguration();

            if (Debugger.IsAttached)
            {
                var debugTarget = new ConsoleTarget();
                config.AddTarget("debug", debugTarget);
                debugTarget.Layout = "${longdate} [${logger}] ${message}";
                var debugLogRule = new LoggingRule("*", NLog.LogLevel.Debug, debugTarget);
                config.LoggingRules.Add(debugLogRule);
            }

            // This target is only referenced through the rule below, which matches only the logger
            // named JSEvents.
            FileTarget fileTarget = new FileTarget {
                FileName = Path.Combine(AppPaths.LogDirectory, LOG_FILE_NAME_JSEVENTS),
                Layout = "[${longdate}] ${message}",
            };
            // Created here so that the first GetJsLogFactory call also prepares the timestamp
            // source that JsEvent and JsMetric read.
            _jsEventTimeSource = new TimeZoneWithDelta();
            var fileLogRule = new LoggingRule(LoggerJsEventsName, NLog.LogLevel.Debug, fileTarget);
            config.LoggingRules.Add(fileLogRule);

            return config;
        }

		public static void Disable()
		{
			// Clears only the global rules, so nothing more reaches the service file, console or
			// event log. JS logging keeps working.
			LogManager.Configuration.LoggingRules.Clear();
			LogManager.ReconfigExistingLoggers();
		}

        private static void deleteTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ClearOldFiles();
        }

        private static string GetClassName(object clazz)
        {
            // A string argument is used as the logger name as it is; any other object gives its
            // short runtime type name, for example "MasterMode". A null argument throws on
            // GetType.
            string name = clazz as string;
            return name ?? clazz.GetType().Name;
        }

        private static Logger GetLogger(object clazz)
        {
            return LogManager.GetLogger(GetClassName(clazz));
        }

        public static void Debug(object clazz, string message)
        {
            GetLogger(clazz).Debug(message);
        }

        public static void Info(object clazz, string message)
        {
            GetLogger(clazz).Info(message);
        }

        public static void Error(object clazz, string message)
        {
            GetLogger(clazz).Error(message);
        }

        public static void Warn(object clazz, string message)
        {
            GetLogger(clazz).Warn(message);
        }

        public static void Fatal(object clazz, string message)
        {
            GetLogger(clazz).Fatal(message);
        }

        public static void UnhandledException(string name,string message,Exception ex)
        {
            // Logs at Debug level under the given name, and the exception's text follows the
            // message after ": ".
            LogManager.GetLogger(name).Debug(message + ": " + ex);
        }

        /// <summary>
        /// The factory is created lazily on first use, under a lock, and that creation also sets
        /// _jsEventTimeSource.
        /// </summary>
        private static LogFactory GetJsLogFactory()
        {
            // Under the lock, only one thread can create the factory, and every caller receives
            // the same instance.
            lock (JsLogFactoryLock)
                return _jsLogFactory ?? (_jsLogFactory = new LogFactory(CreateJsLoggingConfiguration()));
        }

		public static void JsEvent(string evt, string element, string path, string serializedParams)
		{
		    // In demo mode nothing is written, and no metrics are recorded.
		    if (VersionControl.IsDemo) return;
            string textForLog = evt + " " + element + " " + path + " " + serializedParams;
            // This call has to come before reading _jsEventTimeSource, because the first call is
            // what assigns that field.
            var jsLogger = GetJsLogFactory().GetLogger(LoggerJsEventsName);
		    var jsEventInfo = new LogEventInfo(NLog.LogLevel.Info, LoggerJsEventsName, textForLog) {TimeStamp = _jsEventTimeSource.Time };
            jsLogger.Log(jsEventInfo);

			//Метрика для kpi
			if (!String.IsNullOrEmpty(evt) && !String.IsNullOrEmpty(path) && evt == "ViewPage" && path == "PageKpi")
				JsMetric("kpishow", 1);
			// Each page counts both its view and a ButtonRefresh click under one metric. Because
			// the event and path pairs differ, at most one metric is recorded per call. For
			// example, ("Click", "ButtonRefresh", "PagePlans") writes the event line and then one
			// "sellersshow" metric.
			if (!String.IsNullOrEmpty(evt) && !String.IsNullOrEmpty(element) && evt == "Click" && element == "ButtonRefresh" && path == "PageKpi")
				JsMetric("kpishow", 1);
			//Метрика для продавцов
			if (!String.IsNullOrEmpty(evt) && !String.IsNullOrEmpty(path) && evt == "ViewPage" && path == "PagePlans")
				JsMetric("sellersshow", 1);
			if (!String.IsNullOrEmpty(evt) && !String.IsNullOrEmpty(element) && evt == "Click" && element == "ButtonRefresh" && path == "PagePlans")
				JsMetric("sellersshow", 1);
			//Метрика для торговых точек
			if (!String.IsNullOrEmpty(evt) && !String.IsNullOrEmpty(path) && evt == "ViewPage" && path == "PageRatingTrade")
				JsMetric("tradepointsshow", 1);
			if (!String.IsNullOrEmpty(evt) && !String.IsNullOrEmpty(element) && evt == "Click" && element == "ButtonRefresh" && path == "PageRatingTrade")
				JsMetric("tradepointsshow", 1);

            // Метрика для бонусов кассира
            if (!String.IsNullOrEmpty(evt) && !String.IsNullOrEmpty(path) && evt == "view_page" && path == "cashier-bonuses-page")
                JsMetric("kpishow", 1);
            // The cashier bonuses page reports lowercase event names and a CSS-style element, and
            // is counted as "kpishow" like the KPI page.
            if (!String.IsNullOrEmpty(evt) && !String.IsNullOrEmpty(element) && evt == "click" && element == "DIV.bonuses-top-button-block icon-refresh-stats" && path == "cashier-bonuses-page")
                JsMetric("kpishow", 1);
		}

		public static void JsMetric(string name, double time)
		{
            if (VersionControl.IsDemo) return;
            // Produces lines such as "Metric kpishow [<auth type> <suffix> 1]". The double is
            // formatted with the current culture, so a fraction may be written with a comma.
            string lastMetrics = "Metric " + name + " [" + InterfaceManager.Core.GetAuthType() + " " + InterfaceManager.Core.GetMetricSuffix() + " " + time + "]";
            var jsLogger = GetJsLogFactory().GetLogger(LoggerJsEventsName);
			var jsEventInfo = new LogEventInfo(NLog.LogLevel.Info, LoggerJsEventsName, lastMetrics) {TimeStamp = _jsEventTimeSource.Time };
            jsLogger.Log(jsEventInfo);
		}

        private static void ClearOldFiles ()
        {
            try
            {
                // Any failure, such as a missing archive folder, is swallowed, so cleanup never
                // stops Init or the timer.
                FileInfo[] files = new DirectoryInfo(ArchiveDirectory).GetFiles("*.log");
                foreach (FileInfo info in files)
                {
                    var diff = DateTime.UtcNow - info.LastWriteTimeUtc;
                    // The comparison is strict. A file last written 9 days ago is deleted, while
                    // one written exactly 8 days ago stays.
                    if (diff > TimeSpan.FromDays(ArchiveFiles + 1))
                    {
                        FileUtils.SafeDeleteFile(info.FullName);
                    }
                }
            }
            catch (Exception) { }
        }
	}
}
