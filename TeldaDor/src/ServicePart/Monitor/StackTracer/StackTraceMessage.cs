/*
 * Describes one stack frame as four settable values, used as the elements of
 * ExceptionMessage.StackTrace. ToString writes line number, class, file and method in that order
 * into one bracketed line; unset strings show as empty and an unset line number as 0.
 */
namespace TeldaDor.ServicePart.Monitor.StackTracer
{
	public class StackTraceMessage
	{
		private int _lineNumber;
		public int LineNumber {
			get { return _lineNumber; }
			set { _lineNumber = value; }
		}

		private string _className;

		public string ClassName
		{
			get { return _className; }
			set { _className = value; }
		}

		private string _fileName;

		public string FileName
		{
			get { return _fileName; }
			set { _fileName = value; }
		}

		private string _methodName;

		public string MethodName
		{
			get { return _methodName; }
			set { _methodName = value; }
		}

        public override string ToString()
        {
            return string.Format("[RaygunErrorStackTraceLineMessage: LineNumber={0}, ClassName={1}, FileName={2}, MethodName={3}]", LineNumber, ClassName, FileName, MethodName);
        }
    }
}
