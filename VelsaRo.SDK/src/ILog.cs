using System;

namespace VelsaRo.SDK
{
	/// <summary>
	/// Log of one plug-in; the first argument is the class or tag the line is written for.
	/// </summary>
	public interface ILog
	{
		void Info(object cls, string message);
		void InfoFormat(object cls, string format, object arg);
		void InfoFormat(object cls, string format, params object[] args);
		void InfoFormat(object cls, string format, object arg1, object arg2);
		void InfoFormat(object cls, string format, object arg1, object arg2, object arg3);
		void Warn(object cls, string message);
		void WarnFormat(object cls, string format, object arg);
		void WarnFormat(object cls, string format, params object[] args);
		void WarnFormat(object cls, string format, object arg1, object arg2);
		void WarnFormat(object cls, string format, object arg1, object arg2, object arg3);
		void Error(object cls, string message);
		void Error(object cls, string message, Exception exception);
		void ErrorFormat(object cls, string format, object arg);
		void ErrorFormat(object cls, string format, params object[] args);
		void ErrorFormat(object cls, string format, object arg0, object arg1);
		void ErrorFormat(object cls, string format, object arg1, object arg2, object arg3);
	}
}
