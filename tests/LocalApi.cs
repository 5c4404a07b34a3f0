using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Tests
{
	/// <summary>
	/// Plays the loyalty JSON-RPC API on localhost: records each request and answers it with
	/// Answer (default: a profile for POSProfile, {} for anything else).
	/// </summary>
	public class LocalApi
	{
		readonly HttpListener _listener = new HttpListener();
		readonly List<JObject> _requests = new List<JObject>();

		public int Port { get; private set; }

		/// <summary>
		/// Returns the whole JSON reply for a request, or null to answer HTTP 500.
		/// </summary>
		public Func<JObject, JObject> Answer { get; set; }

		public LocalApi()
		{
			Port = TestEnv.FreePort();
			_listener.Prefixes.Add("http://localhost:" + Port + "/");
			_listener.Start();
			Answer = Default;
			new Thread(Loop) { IsBackground = true }.Start();
		}

		public static JObject Result(JObject request, JToken result)
		{
			return new JObject { { "jsonrpc", "2.0" }, { "id", request["id"] }, { "result", result } };
		}

		public static JObject Error(JObject request, int code)
		{
			return new JObject { { "jsonrpc", "2.0" }, { "id", request["id"] }, { "error", new JObject { { "code", code }, { "message", "error " + code } } } };
		}

		public static JObject Default(JObject request)
		{
			if ((string) request["method"] == "POSProfile")
				return Result(request, new JObject { { "ts", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "posMap", new JObject() } });
			return Result(request, new JObject());
		}

		public List<JObject> Requests(string method)
		{
			lock (_requests) return _requests.Where(r => (string) r["method"] == method).ToList();
		}

		void Loop()
		{
			while (true)
			{
				var ctx = _listener.GetContext();
				string body;
				using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
				var request = JObject.Parse(body);
				request["path"] = ctx.Request.Url.AbsolutePath;
				lock (_requests) _requests.Add(request);
				var answer = Answer(request);
				if (answer == null)
				{
					ctx.Response.StatusCode = 500;
					ctx.Response.Close();
					continue;
				}
				var bytes = Encoding.UTF8.GetBytes(answer.ToString());
				ctx.Response.ContentType = "application/json";
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			}
		}
	}
}
