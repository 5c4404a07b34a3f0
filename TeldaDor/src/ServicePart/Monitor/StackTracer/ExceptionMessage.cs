/*
 * Carries an exception as plain settable fields: class name, message, extra data, an array of
 * stack frames, and InnerError. InnerError is another instance of the same type, so a chain of
 * causes can nest to any depth.
 */
using System.Collections;
namespace TeldaDor.ServicePart.Monitor.StackTracer
{
	public class ExceptionMessage
	{
		private ExceptionMessage _innerError;
		public ExceptionMessage InnerError {
			get { return _innerError; }
			set { _innerError = value; }
		}

		private IDictionary _data;

		public IDictionary Data
		{
			get { return _data; }
			set { _data = value; }
		}

		private string _className;

		public string ClassName
		{
			get { return _className; }
			set { _className = value; }
		}

        private string _message;

        public string Message
        {
			get { return _message; }
			set { _message = value; }
		}

		private StackTraceMessage[] _stackTrace;

		public StackTraceMessage[] StackTrace
		{
			get { return _stackTrace; }
			set { _stackTrace = value; }
		}

        public override string ToString()
        {
            // A nested InnerError is formatted by this same method. Data and StackTrace show
            // whatever their own ToString gives, and null fields come out empty.
            return string.Format("[ExceptionMessage: InnerError={0}, Data={1}, ClassName={2}, Message={3}, StackTrace={4}]", InnerError, Data, ClassName, Message, StackTrace);
        }
    }
}
