/*
 * Gives each plugin its own NLog logger factory writing to a per-plugin file, and forwards the
 * SDK's log calls to it. Every call looks up a logger named after its first argument, so entries
 * show the calling class in brackets, and format strings and arguments are passed straight to
 * NLog.
 */
using System;
using System.Diagnostics;
using System.IO;
using TeldaDor.Common;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using ILog = VelsaRo.SDK.ILog;

namespace TeldaDor.SdkManager.Implementations
{
	internal class LogImpl : ILog
	{
		readonly LogFactory _factory;
		/// <summary>
		/// Builds a private configuration rather than using the global NLog setup. Everything at
		/// Debug and above goes to plugin-&lt;name&gt;.log in the log directory, archived daily
		/// with rolling numbering, keeping at most Log.ArchiveFiles archives. For name Foo the live
		/// file is plugin-Foo.log.
		/// </summary>
		public LogImpl(string name)
		{
			LoggingConfiguration nlogConfig = new LoggingConfiguration();

			var layout = @"${longdate} [${logger}] ${message}";
			var fileTarget = new FileTarget();
			nlogConfig.AddTarget("file", fileTarget);

			fileTarget.FileName = Path.Combine(AppPaths.LogDirectory, "plugin-" + name + ".log");
			fileTarget.Layout = layout;
			fileTarget.ArchiveFileName = Path.Combine(Log.ArchiveDirectory, "plugin-" + name + ".${date:format=yyyy-MM-dd}.log");
			fileTarget.ArchiveEvery = FileArchivePeriod.Day;
			fileTarget.ArchiveNumbering = ArchiveNumberingMode.Rolling;
			fileTarget.MaxArchiveFiles = Log.ArchiveFiles;

			// The console target is added only while a debugger is attached, so normal runs write
			// to the file alone.
			if (Debugger.IsAttached)
			{
				var consoleTarget = new ConsoleTarget();
				nlogConfig.AddTarget("debug", consoleTarget);

				consoleTarget.Layout = layout;
				nlogConfig.LoggingRules.Add(new LoggingRule("*", LogLevel.Debug, consoleTarget));
			}

			nlogConfig.LoggingRules.Add(new LoggingRule("*", LogLevel.Debug, fileTarget));

			_factory = new LogFactory(nlogConfig);
		}

		/// <summary>
		/// A string argument is used directly as the logger name, and any other object gives its
		/// runtime type's short name. The argument must not be null, because GetType would then
		/// throw.
		/// </summary>
		static string GetClassName(object clazz)
		{
			string nameFromStringParam = clazz as string;
			return nameFromStringParam ?? clazz.GetType().Name;
		}

		private Logger GetLogger(object clazz)
		{
			return _factory.GetLogger(GetClassName(clazz));
		}

		public void Error(object cls, string message)
		{
			GetLogger(cls).Error(message);
		}

		public void Error(object cls, string message, Exception exception)
		{
			// The exception is appended through its ToString, so its type, message and stack trace
			// end up in the same text as the message.
			GetLogger(cls).Error(message + ": " + exception);
		}

		public void ErrorFormat(object cls, string format, object arg)
		{
			GetLogger(cls).Error(format, arg);
		}

		public void ErrorFormat(object cls, string format, params object[] args)
		{
			GetLogger(cls).Error(format, args);
		}

		public void ErrorFormat(object cls, string format, object arg0, object arg1)
		{
			GetLogger(cls).Error(format, arg0, arg1);
		}

		public void ErrorFormat(object cls, string format, object arg1, object arg2, object arg3)
		{
			GetLogger(cls).Error(format, arg1, arg2, arg3);
		}

		public void Info(object cls, string message)
		{
			GetLogger(cls).Info(message);
		}

		public void InfoFormat(object cls, string format, object arg)
		{
			GetLogger(cls).Info(format, arg);
		}

		public void InfoFormat(object cls, string format, params object[] args)
		{
			GetLogger(cls).Info(format, args);
		}

		public void InfoFormat(object cls, string format, object arg1, object arg2)
		{
			GetLogger(cls).Info(format, arg1, arg2);
		}

		public void InfoFormat(object cls, string format, object arg1, object arg2, object arg3)
		{
			GetLogger(cls).Info(format, arg1, arg2, arg3);
		}

		public void Warn(object cls, string message)
		{
			GetLogger(cls).Warn(message);
		}

		public void WarnFormat(object cls, string format, object arg)
		{
			GetLogger(cls).Warn(format, arg);
		}

		public void WarnFormat(object cls, string format, params object[] args)
		{
			GetLogger(cls).Warn(format, args);
		}

		public void WarnFormat(object cls, string format, object arg1, object arg2)
		{
			GetLogger(cls).Warn(format, arg1, arg2);
		}

		public void WarnFormat(object cls, string format, object arg1, object arg2, object arg3)
		{
			GetLogger(cls).Warn(format, arg1, arg2, arg3);
		}
	}
}
