using System;
using System.Linq;

namespace TeldaDor.ServicePart.Monitor.StackTracer
{
	/// <summary>
	/// Turns an exception and its chain of inner exceptions into ExceptionMessage reports.
	/// </summary>
	public static class ExceptionMessageBuilder
	{
		public static ExceptionMessage Build(Exception ex)
		{
			var frames = new System.Diagnostics.StackTrace(ex, true).GetFrames() ?? new System.Diagnostics.StackFrame[0];
			return new ExceptionMessage
			{
				ClassName = ex.GetType().FullName,
				Message = ex.Message,
				Data = ex.Data,
				StackTrace = frames.Select(f => new StackTraceMessage
				{
					LineNumber = f.GetFileLineNumber(),
					FileName = f.GetFileName(),
					ClassName = f.GetMethod() != null && f.GetMethod().DeclaringType != null ? f.GetMethod().DeclaringType.FullName : null,
					MethodName = f.GetMethod() != null ? f.GetMethod().Name : null
				}).ToArray(),
				InnerError = ex.InnerException != null ? Build(ex.InnerException) : null
			};
		}
	}
}
