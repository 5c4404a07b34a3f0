namespace TeldaDor.ServicePart.Monitor {
	/// <summary>
	/// Error codes of monitor responses, JSON-RPC style: the standard codes where one fits,
	/// application codes from -32001 down otherwise.
	/// </summary>
	public static class Errors {
		public const int NOT_SUPPORTED = -32601;
		public const int INVALID_PARAMS = -32602;
		public const int INTERNAL_ERROR = -32603;
		public const int OPERATION_IN_PROGRESS = -32001;
		public const int TEST_NOT_FOUND = -32002;
		public const int WATCHER_NOT_RUNNING = -32003;

		public static string GetMessageByCode(int code) {
			switch (code) {
				case NOT_SUPPORTED: return "Method not supported";
				case INVALID_PARAMS: return "Invalid params";
				case INTERNAL_ERROR: return "Internal error";
				case OPERATION_IN_PROGRESS: return "Operation in progress";
				case TEST_NOT_FOUND: return "Test not found";
				case WATCHER_NOT_RUNNING: return "Watcher not running";
				default: return "Unknown error";
			}
		}
	}
}
