/*
 * Starts a named diagnostic test on a background thread and replies at once that it has started.
 * The results go out later through the current monitoring channel as a separate message.
 */
using System.Collections.Generic;
using System.Threading;
using TeldaDor.ServicePart.Monitor.StackTracer;
using TeldaDor.ServicePart.Utils.Tests;
using TeldaDor.ServicePart.Utils.Tests.Base;

namespace TeldaDor.ServicePart.Monitor.Responses
{
	/// <summary>
	/// Команда на запуск теста
	/// </summary>
	public class RunTestResponse : BaseMonitorResponse
	{
		public override void Execute()
		{
			var testType = CheckParameters("test");
            if(testType == null)
                return;
            BaseTest test = null;
		    // Test names are matched exactly and case-sensitively; any other name produces
		    // TEST_NOT_FOUND.
		    if ("apimigration".Equals(testType))
		    {
                test = new ApiMigrationTest();
		    }
		    else if ("interactorxmlreader".Equals(testType))
		    {
		        test = new InteractorXmlReaderTest();
		    }
		    if (test == null)
		    {
		        Error(Errors.TEST_NOT_FOUND);
		    }
		    else
		    {
                var thread = new Thread(() => ExecuteTest(test, testType));
                thread.Start();
                Success(new Dictionary<string, object> { { "teststarted", true } });
		    }
        }

        private void ExecuteTest(BaseTest test, string type)
        {
            var fields = new Dictionary<string, object>()
            {
                {"type", type}
            };
            // Exceptions from Run or ConvertResult are caught and stored as an "error" field, so a
            // report carrying "type" and either "ops" or "error" is sent whether the test succeeds
            // or throws.
            try
            {
                test.Run();
                fields.Add("ops", test.ConvertResult());
            }
            catch (System.Exception ex)
            {
                fields.Add("error", ExceptionMessageBuilder.Build(ex));
            }
            MonitoringManager.CurrentMonitoring.SendTestResults(fields);
        }
    }
}
