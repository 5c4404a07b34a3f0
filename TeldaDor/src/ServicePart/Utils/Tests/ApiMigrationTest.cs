/*
 * Runs four independent network checks against the cheque service and returns one TestOperation
 * per check, in the order listed: an ICMP ping to a fixed IP, a DNS lookup of the host name, then
 * HTTPS and plain HTTP GET requests to that host. Each check catches its own exceptions and turns
 * them into an OperationError, so a failure in one does not stop the later ones. Successful checks
 * carry no errors, and only the ping adds measured data. Pinging the raw IP while the other checks
 * go through the host name separates plain reachability from name resolution.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using TeldaDor.ServicePart.Utils.Tests.Base;

namespace TeldaDor.ServicePart.Utils.Tests
{
    internal class ApiMigrationTest : BaseTest
    {
        private static readonly string ApiIP = "203.0.113.10";
        private static readonly string ApiHost = "api.cheque-service.example";

        protected override List<TestOperation> Process()
        {
            // The checks run while this list is built, so they execute in exactly this order.
            return new List<TestOperation>
            {
                PingAPIIP(),
                ResolveAPI(),
                ConnectHttps(),
                ConnectHttp()
            };
        }

        private TestOperation PingAPIIP()
        {
            using (Ping pingSender = new Ping())
            {
                try
                {
                    PingReply reply = pingSender.Send(ApiIP);
                    if (reply != null)
                    {
                        // A reply such as TimedOut still arrives as a PingReply, so failure is
                        // decided by Status, which is stored under "code".
                        if (reply.Status != IPStatus.Success)
                            return new TestOperation("ping",
                                new List<OperationError> {new OperationError("invalid status", new Dictionary<string, object> {{"code", reply.Status}})},
                                null);
                        // RoundtripTime is in milliseconds and is recorded only when the status is
                        // Success.
                        return new TestOperation("ping", null, new Dictionary<string, object> {{"time", reply.RoundtripTime}});
                    }
                    return new TestOperation("ping", new List<OperationError> {new OperationError("no reply")}, null);
                }
                catch (Exception e)
                {
                    // The exception is printed to the console and also kept as the error
                    // description.
                    Console.WriteLine(e);
                    return new TestOperation("ping", new List<OperationError> {new OperationError(e.Message)}, null);
                }
            }
        }

        private TestOperation ResolveAPI()
        {
            try
            {
                // The resolved addresses are discarded; the check passes or fails only on whether
                // the lookup throws.
                Dns.GetHostEntry(ApiHost);
                return new TestOperation("resolve", null, null);
            }
            catch (Exception e)
            {
                return new TestOperation("resolve", new List<OperationError> {new OperationError(e.Message)}, null);
            }
        }

        private TestOperation ConnectHttps()
        {
            string url = "https://" + ApiHost;
            try
            {
                TestConnection(url);
                return new TestOperation("ConnectHttps", null, null);
            }
            catch (Exception e)
            {
                return new TestOperation("ConnectHttps", new List<OperationError> {new OperationError(e.Message)}, null);
            }
        }

        private TestOperation ConnectHttp()
        {
            string url = "http://" + ApiHost;
            try
            {
                TestConnection(url);
                return new TestOperation("ConnectHttp", null, null);
            }
            catch (Exception e)
            {
                return new TestOperation("ConnectHttp", new List<OperationError> {new OperationError(e.Message)}, null);
            }
        }

        private void TestConnection(string url)
        {
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
            // Timeout is in milliseconds, so the seconds constant is scaled; a value of 30 would
            // give 30000.
            request.Timeout = Constants.WwwRequestTimeoutSeconds * 1000;
            request.Method = "GET";
            request.KeepAlive = true;
            // HttpWebRequest throws WebException for error status codes as well as for connection
            // failures, so either case makes the calling check fail.
            HttpWebResponse response = (HttpWebResponse) request.GetResponse();
            var webStream = response.GetResponseStream();
            // A missing body stream is turned into an exception so that the caller records it as a
            // failed connection.
            if (webStream == null)
            {
                throw new ArgumentException("stream");
            }
            var responseReader = new System.IO.StreamReader(webStream);
            // The body is read to the end so the check covers the full transfer and not just the
            // response headers.
            responseReader.ReadToEnd();
        }
    }
}
