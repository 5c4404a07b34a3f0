/*
 * Reports application crashes and selected server and API failures to Raygun through one static
 * client. Init creates the client and only then hooks the core's reporter registration, AppDomain
 * crashes and unobserved task faults. Each ReportException overload copies fields of its exception
 * type into a custom-data dictionary and sends it in the background, returning quietly when no
 * client exists. Both crash handlers log, send synchronously through SendException, stop the
 * service queues and end the process. DetachHandler removes the three hooks but leaves the client
 * set, so explicit reports still go out afterwards.
 */
using TeldaDor.Common.ErrorReporter.Exceptions;
using Mindscape.Raygun4Net;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace TeldaDor.Common.ErrorReporter
{
    /// <summary>
    /// Sends crashes and failed server calls to Raygun; every report is skipped while Init has not
    /// succeeded.
    /// </summary>
    public static class ErrorReporter
    {
        private static readonly string TAG = "ErrorReporter";

        /// <summary>
        /// Null until Init succeeds; each ReportException returns early on null and SendException
        /// logs an error instead of sending.
        /// </summary>
        private static RaygunClient _raygunClient;

        public static void Init(string apiKey)
        {
            Log.Info(TAG, "Initializing Raygun");
            try
            {
                // If creating the client fails, the handlers are not attached and reporting stays
                // off.
                _raygunClient = new RaygunClient(apiKey);
            }
            catch (Exception e)
            {
                Log.Fatal(TAG, "Failed to initialize Raygun: " + e + ", bugtracking disabled");
                return;
            }

            // Handlers are attached only after the client exists, so a crash reported through them
            // always has a client to send with.
            AttachHandler();
        }

        public static void UpdateUserInfo()
        {
            // Raygun groups reports by this user, here the pos id.
            if (_raygunClient != null) _raygunClient.User = Configuration.Config.ServiceCredentials.PosId;
        }

        /// <summary>
        /// Server 500 errors send only the url and query, with no posid, unlike the other three
        /// overloads.
        /// </summary>
        public static void ReportException(GmServerError500Exception ex)
        {
            if (_raygunClient == null) return;
            var customData = new Dictionary<string, object>
            {
                {"url", ex.Url},
                {"query", ex.Query}
            };
            _raygunClient.SendInBackground(ex, null, customData);
        }

        public static void ReportException(GmJsException ex)
        {
            if (_raygunClient == null) return;
            // The JS line number is converted to a string, so every value in this dictionary is a
            // string.
            var customData = new Dictionary<string, object>
            {
                {"posid", Configuration.Config.ServiceCredentials.PosId},
                {"jsurl", ex.Url},
                {"jsline", Convert.ToString(ex.Line)},
                {"jsexception", ex.Exception}
            };
            _raygunClient.SendInBackground(ex, null, customData);
        }

        public static void ReportException(GmSendGenericChequeApiException ex)
        {
            if (_raygunClient == null) return;
            var customData = new Dictionary<string, object>
            {
                {"posid", Configuration.Config.ServiceCredentials.PosId},
                {"url", ex.Url},
                {"query", ex.Querystring}
            };
            // Only the errordata lookup is guarded; if it fails, the report at the end still goes
            // out without that key.
            try
            {
                if (ex.CustomData != null)
                {
                    // CustomData must be a Dictionary<string, object> whose "error" value is a
                    // string; otherwise the cast fails and the report goes without errordata.
                    var data = (Dictionary<string, object>)ex.CustomData;
                    // A missing "error" key throws KeyNotFoundException, which is caught the same
                    // way as a failed cast.
                    customData["errordata"] = (string)data["error"];
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, "reportException GenericCheque: " + e);
            }
            _raygunClient.SendInBackground(ex, null, customData);
        }

        /// <summary>
        /// Same handling as the generic cheque overload; only the log text differs.
        /// </summary>
        public static void ReportException(GmSendNormalizedChequeApiException ex)
        {
            if (_raygunClient == null) return;
            var customData = new Dictionary<string, object>
            {
                {"posid", Configuration.Config.ServiceCredentials.PosId},
                {"url", ex.Url},
                {"query", ex.Querystring}
            };
            try
            {
                if (ex.CustomData != null)
                {
                    var data = (Dictionary<string, object>)ex.CustomData;
                    customData["errordata"] = (string)data["error"];
                }
            }
            catch (Exception e)
            {
                Log.Error(TAG, "reportException NormalizedCheque: " + e);
            }
            _raygunClient.SendInBackground(ex, null, customData);
        }

        private static void AttachHandler()
        {
            InterfaceManager.Core.RegisterErrorReporterForApp();
            AppDomain.CurrentDomain.UnhandledException += UnhandledException;
            // Unobserved task faults surface when a faulted task whose exception was never read is
            // finalized; here they end the process like any other crash.
            TaskScheduler.UnobservedTaskException += TaskSchedulerUnobservedTaskException;
        }

        /// <summary>
        /// The client is not cleared here, so ReportException and SendException keep sending after
        /// the hooks are removed.
        /// </summary>
        public static void DetachHandler()
        {
            InterfaceManager.Core.UnregisterErrorReporterForApp();
            TaskScheduler.UnobservedTaskException -= TaskSchedulerUnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException -= UnhandledException;
        }

        /// <summary>
        /// Callers outside the crash handlers get a blocking send, so this can stall the calling
        /// thread while Raygun is contacted.
        /// </summary>
        public static void SendException(Exception exception, Dictionary<string, object> customData)
        {
            if (_raygunClient == null)
            {
                Log.Error(TAG, "ErrorReporter.Init must be called before SendException may be called");
                return;
            }

            // Synchronous, unlike the other reports, so the data is sent before the process exits
            // in the handlers below.
            _raygunClient.Send(exception, null, customData);
        }

        // Обработка ошибок приложениия
        private static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // While a debugger is attached, the crash is left to the debugger and nothing is
            // reported.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                return;
            }

            var exception = (Exception)e.ExceptionObject;
            Log.Error(TAG, "UnhandledException:" + exception.Message);
            Log.Error(TAG, exception.StackTrace);
            Log.UnhandledException(TAG, "UnhandledException", exception);
            // Custom data comes from the core at crash time, so it reflects the application's
            // state at the moment of the failure.
            SendException(exception, InterfaceManager.Core.GetExceptionCustomData());
            Service.StopQueues();
            // Queues are stopped first; the process then ends with exit code 710.
            Environment.Exit(710);
        }

        private static void TaskSchedulerUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                return;
            }
            // A missing event or exception is ignored, and the process keeps running.
            if (e == null) return;
            if (e.Exception == null) return;
            Log.UnhandledException(TAG, "TaskSchedulerUnobservedTaskException", e.Exception);
            SendException(e.Exception, InterfaceManager.Core.GetExceptionCustomData());
            // The same exit code 710 as for unhandled exceptions, so both crash paths look
            // identical to whatever watches the process.
            Service.StopQueues();
            Environment.Exit(710);
        }
    }
}
