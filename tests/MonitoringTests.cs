using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TeldaDor;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using TeldaDor.Common.Credentials;
using TeldaDor.SdkManager;
using TeldaDor.SdkManager.Implementations;
using TeldaDor.SdkManager.Models;
using TeldaDor.ServicePart.Cheque.ChunkedSender;
using TeldaDor.ServicePart.Event;
using TeldaDor.ServicePart.Inventory;
using TeldaDor.ServicePart.Monitor;
using TeldaDor.ServicePart.Monitor.Downloader;
using TeldaDor.ServicePart.Monitor.Services;
using TeldaDor.ServicePart.Monitor.Uploader;
using TeldaDor.ServicePart.Price;
using VelsaRo.SDK.Monitoring;
using Xunit;

namespace Tests
{
	[CollectionDefinition("Monitoring")]
	public class MonitoringCollection : ICollectionFixture<MonitorHub> { }

	/// <summary>
	/// Plays the monitoring server on [kkm] monitor_url: plain websocket with the Engine.IO v3
	/// handshake for the socket.io client, TLS (self-signed localhost certificate) for uploads to
	/// /mupload. A MonitoringTinySio with forceHttp is the process's CurrentMonitoring meanwhile.
	/// </summary>
	public class MonitorHub : IDisposable
	{
		const string Pfx =
			"MIIF/QIBAzCCBccGCSqGSIb3DQEHAaCCBbgEggW0MIIFsDCCAq8GCSqGSIb3DQEHBqCCAqAwggKcAgEAMIIClQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMwDgQITsdwmz8llMsCAggAgIICaExNSk" +
			"U62vzTSHS2HyazsKpPTixzLro1E5En+a3P5C4ZtTz16ibxxxb4lA0rCFtR6zZGpIDdaYR0X5sGUPtE5Dfptbrnw/eKPbrQsOvslvUe/1ICTYEDzRCUxslpLMfwQ7Wb0QR2Xfr0yFi4utVL+QfvZ9oT" +
			"rk6GUHfnaHyn7A10Vo1+Dds8Lu9O/aB766WZGHvZTu0rWTjj7v9a6LogsDVcmjTSlJfm2CA8WbqAc2Ww9kczdRaWXkIrks/zV61kh/ucomNW10hfzJmBUTa1VT3xNcslHe/g8Smk5xrHC6oIaXX+XU" +
			"EzHUfdXGB2TNdqhFPjCywXIO0a7FRTv7CO0aql3lMAKI0zxMGFJOBiUjrAh+gYYGp2iyAx1hNZb0yVS5NuC3YJK5lq1Z1SfMntXNPhDhLP7shGBs3u1VxcqNxLkf74u90vP+wJW4pys2wTIzrFi7zM" +
			"ppCIU3e1fXLwNpvUtD+fKbEtNZefaWzPxzWYtXwfrSyuJqyTJBN1vr3fH/A4ahlX9Z9sfSaxz4a2H+pbGBbT2L41IXE3/iZXqCFEVmVztA4Wy6/WqdKHvOZcSVn7mh13ixOb36tvYyNYRwAWjxod+e" +
			"KLG3g5Azrgw2H+e3CdSkWtk40bDPQtk4oJPGaAWngxqvupvPYA55s/KShOjo8ryX9S6QNlMWP8qmWhSqtrgp9r5NVPhdvxWlRWNF/hgJhtHha0oaaw2apnIfvzBFy8bGjaUaJRXM+YzrFnsa55EIpj" +
			"B8hNiqx3JE7jNzMziRxdhWlp6TyVHwOGcO3Pz2b2JeatXuED87pA0Dddg5opWHHljCwwggL5BgkqhkiG9w0BBwGgggLqBIIC5jCCAuIwggLeBgsqhkiG9w0BDAoBAqCCAqYwggKiMBwGCiqGSIb3DQ" +
			"EMAQMwDgQIZZHPiRVA+00CAggABIICgJOuRdvDR2/3bcJExK9lPSW/paq6EpK7UT/4ry2FvjsQDYv0xKDRu3g8mXxolscSU0rKumIbTwUp/lKZoYiWdh5GkOQDNPzkRLJpBX643rPRjUpa7awg5d1I" +
			"JOWk0dbzDnEyJJquqXqfSJNZibqHeApJ5qW4JXyKQnPPVdGqgytKJ3wPz8uBU25rqFh3f6XP19WQexTNcfD5WkOkT0kuQ0tzEwoqmgi+mnw4SfAgILwWkfiwpOifiJ6fOdeYKdvOFI6d56Op49SOR/" +
			"GhaLqGNwUTAgf2MioCxVhVcybRTCEDvvXIfZLVf1rCLDm79lXFYkKgX6v6Kg7q+i+qzUqWFkOPj2R2eZo0mLC4C00+rgprFLG2U2LEcFfDV56HMpB/uEyC6vDrMfOnhVJhDh4SsYKGdSukLWYsybIx" +
			"pkvCtxAXT/TIpyBcaQtQEA+d/3jizHsUOAnEijkJEQjCDRFzM6Tato7bRCsPWAgJOQvCUYuo34cDL+P33pdLDu2J2V0rc2A1po+9VMTufaesxniZzRsg3x+6jOvEAkFbBBHVlfT9/2+Kb5fLTpCIP3" +
			"2JE4355WOPnot0zSCMnnjBlF0QlEAXWuVi3ygTj4LgWyjxMJg4BaIlD1npHlMUqYExGx/1GZm8sLRKDAjKOBdZn9tYAF2URkmiFBAJRrf2qCbBwO5cVsBbYHbVxJa60XwVCqfbuPN40+fxU28yVbdF" +
			"PqNi2JIXL+cHoTWYDAD1EeTIIKS2YumzbfNzQuOQToNZcaWk3UPaQ53j2+m++/Jm2guUcdsaRoINxV5CaKOgDOuPS3t1E0LB1QGHk6qW0qieaM8OT/hE2V1+dAwq089skzjmAzQxJTAjBgkqhkiG9w" +
			"0BCRUxFgQUb2rVkVfA7ffV2nibFiPy0Ok8v/0wLTAhMAkGBSsOAwIaBQAEFASgTaMQ3o7CbpimBBmQLhZiiRbvBAj5JxRl/J12KQ==";
		static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
		static readonly FieldInfo Current = Field(typeof(MonitoringManager), "_currentMonitoring");

		readonly X509Certificate2 _cert = new X509Certificate2(Convert.FromBase64String(Pfx), "");
		readonly TcpListener _listener;
		readonly List<string> _frames = new List<string>();
		readonly List<Dictionary<string, string>> _uploads = new List<Dictionary<string, string>>();
		readonly object _oldMonitoring;
		readonly RemoteCertificateValidationCallback _oldCheck;
		Stream _ws;
		int _ids;

		public MonitoringTinySio Mon { get; private set; }
		public int Connections { get; private set; }
		public bool Linked { get { lock (_frames) return _ws != null; } }
		public int UploadStatus = 200;

		public MonitorHub()
		{
			TestEnv.StartServicePart();
			_listener = new TcpListener(IPAddress.Loopback, new Uri("http://" + Config.KkmData.MonitorUrl).Port);
			_listener.Start();
			new Thread(Accept) { IsBackground = true }.Start();
			_oldCheck = ServicePointManager.ServerCertificateValidationCallback;
			ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => e == SslPolicyErrors.None || _cert.Equals(c);
			_oldMonitoring = Current.GetValue(null);
			Mon = new MonitoringTinySio(true, Config.KkmData.MonitorUrl);
			Current.SetValue(null, Mon);
			// As KkmServicePostInit.LoadMonitoring does when [monitor] is enabled.
			UploaderThreadSync.Instance.Start();
			DownloaderThreadSync.Instance.Start();
			StorageService.Instance.Start();
			Mon.Start();
		}

		public void Dispose()
		{
			Current.SetValue(null, _oldMonitoring);
			Mon.Stop();
			UploaderThreadSync.Instance.Stop();
			DownloaderThreadSync.Instance.Stop();
			StorageService.Instance.Stop();
			ServicePointManager.ServerCertificateValidationCallback = _oldCheck;
			_listener.Stop();
			Drop();
		}

		public static FieldInfo Field(Type type, string name)
		{
			return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
		}

		/// <summary>Sends a JSON-RPC request as the server does and returns the client's answer to it.</summary>
		public JObject Call(string method, object parameters)
		{
			var id = "t2-" + Interlocked.Increment(ref _ids);
			Assert.True(TestEnv.WaitFor(() => _ws != null), "monitoring not connected");
			var request = JsonConvert.SerializeObject(new Dictionary<string, object> { { "jsonrpc", "2.0" }, { "id", id }, { "method", method }, { "params", parameters } });
			Send("42" + JsonConvert.SerializeObject(new object[] { "message", request }));
			return Message(m => (string) m["id"] == id && (m["result"] != null || m["error"] != null));
		}

		/// <summary>The first JSON message from the client that matches.</summary>
		public JObject Message(Func<JObject, bool> match)
		{
			JObject found = null;
			TestEnv.WaitFor(() => (found = Messages().FirstOrDefault(match)) != null, 20000);
			Assert.NotNull(found);
			return found;
		}

		public List<JObject> Messages()
		{
			lock (_frames) return _frames.Where(f => f.StartsWith("42")).Select(f => JObject.Parse((string) JArray.Parse(f.Substring(2))[1])).ToList();
		}

		public List<string> Frames()
		{
			lock (_frames) return _frames.ToList();
		}

		/// <summary>Form fields of the uploads of one type that reached /mupload.</summary>
		public List<Dictionary<string, string>> Uploads(string type)
		{
			lock (_uploads) return _uploads.Where(u => u["type"] == type).ToList();
		}

		public Dictionary<string, string> Upload(string type)
		{
			Assert.True(TestEnv.WaitFor(() => Uploads(type).Count > 0, 20000), "no upload of " + type);
			return Uploads(type)[0];
		}

		public static byte[] Bytes(string latin1)
		{
			return Latin1.GetBytes(latin1);
		}

		public void Drop()
		{
			lock (_frames)
			{
				if (_ws != null) _ws.Close();
				_ws = null;
			}
		}

		void Accept()
		{
			while (true)
			{
				TcpClient client;
				try { client = _listener.AcceptTcpClient(); } catch (Exception) { return; }
				new Thread(() => Serve(client)) { IsBackground = true }.Start();
			}
		}

		void Serve(TcpClient client)
		{
			try
			{
				using (client)
				{
					Stream s = client.GetStream();
					var first = new byte[1];
					client.Client.Receive(first, 1, SocketFlags.Peek);
					if (first[0] == 0x16)
					{
						var ssl = new SslStream(s);
						ssl.AuthenticateAsServer(_cert);
						s = ssl;
					}
					var head = new StringBuilder();
					while (!head.ToString().EndsWith("\r\n\r\n")) head.Append((char) ReadN(s, 1)[0]);
					if (Header(head, "Upgrade") == "websocket") WebSocket(s, head);
					else ReceiveUpload(s, head);
				}
			}
			catch (Exception) { }
		}

		static string Header(StringBuilder head, string name)
		{
			return Regex.Match(head.ToString(), "^" + name + ":\\s*(.*?)\r$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Groups[1].Value;
		}

		void WebSocket(Stream s, StringBuilder head)
		{
			var accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(Header(head, "Sec-WebSocket-Key") + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
			Write(s, "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
			lock (_frames)
			{
				_ws = s;
				Connections++;
			}
			Send("0{\"sid\":\"t2\",\"upgrades\":[],\"pingInterval\":300,\"pingTimeout\":5000}");
			Send("40");
			try
			{
				string text;
				while ((text = ReadFrame(s)) != null)
					lock (_frames) _frames.Add(text);
			}
			finally
			{
				lock (_frames) if (_ws == s) _ws = null;
			}
		}

		void Send(string text)
		{
			var data = Encoding.UTF8.GetBytes(text);
			var frame = new List<byte> { 0x81 };
			if (data.Length < 126) frame.Add((byte) data.Length);
			else frame.AddRange(new byte[] { 126, (byte) (data.Length >> 8), (byte) data.Length });
			frame.AddRange(data);
			lock (_frames) _ws.Write(frame.ToArray(), 0, frame.Count);
		}

		static string ReadFrame(Stream s)
		{
			while (true)
			{
				var h = ReadN(s, 2);
				long length = h[1] & 0x7f;
				if (length >= 126)
					length = ReadN(s, length == 126 ? 2 : 8).Aggregate(0L, (a, b) => a << 8 | b);
				var mask = (h[1] & 0x80) != 0 ? ReadN(s, 4) : new byte[4];
				var data = ReadN(s, (int) length);
				for (var i = 0; i < data.Length; i++) data[i] ^= mask[i % 4];
				if ((h[0] & 0x0f) == 8) return null;
				if ((h[0] & 0x0f) == 1) return Encoding.UTF8.GetString(data);
			}
		}

		static byte[] ReadN(Stream s, int n)
		{
			var buffer = new byte[n];
			for (int read = 0, k; read < n; read += k)
				if ((k = s.Read(buffer, read, n - read)) <= 0) throw new EndOfStreamException();
			return buffer;
		}

		void ReceiveUpload(Stream s, StringBuilder head)
		{
			var body = Latin1.GetString(ReadN(s, int.Parse(Header(head, "Content-Length"))));
			var form = new Dictionary<string, string> { { "path", head.ToString().Split(' ')[1] } };
			foreach (var part in body.Split(new[] { "--" + Header(head, "Content-Type").Split('=')[1] }, StringSplitOptions.None))
			{
				var m = Regex.Match(part, "name=\"(\\w+)\".*?\r?\n\r?\n(.*)\r\n\\z", RegexOptions.Singleline);
				if (m.Success) form[m.Groups[1].Value] = m.Groups[2].Value;
			}
			lock (_uploads) _uploads.Add(form);
			Write(s, "HTTP/1.0 " + UploadStatus + " T2\r\nContent-Length: 0\r\n\r\n");
		}

		static void Write(Stream s, string text)
		{
			var bytes = Encoding.ASCII.GetBytes(text);
			s.Write(bytes, 0, bytes.Length);
			s.Flush();
		}
	}

	/// <summary>A plug-in's monitoring command.</summary>
	public class EchoCommand : MarshalByRefObject, IMonitoringCommand
	{
		public Dictionary<string, object> Execute()
		{
			return new Dictionary<string, object> { { "echo", "pong" } };
		}
	}

	/// <summary>The service's platform core, except that Restart only records the call.</summary>
	class RestartRecorder : TeldaDor.Interfaces.IPlatformCore
	{
		readonly TeldaDor.Interfaces.IPlatformCore _core;
		public int Restarts;
		public bool QueuesRunningAtRestart;

		public RestartRecorder(TeldaDor.Interfaces.IPlatformCore core) { _core = core; }

		public void Restart()
		{
			QueuesRunningAtRestart = InventoryItemsSender.Instance.IsRunning();
			Restarts++;
		}

		public void InitOnStart() { _core.InitOnStart(); }
		public string GetAppVersion() { return _core.GetAppVersion(); }
		public void SaveScreenshot(string path) { _core.SaveScreenshot(path); }
		public bool IsRdp() { return _core.IsRdp(); }
		public int GetWorkingAreaWidth() { return _core.GetWorkingAreaWidth(); }
		public void RegisterErrorReporterForApp() { _core.RegisterErrorReporterForApp(); }
		public void UnregisterErrorReporterForApp() { _core.UnregisterErrorReporterForApp(); }
		public void ShowMessageConfigCreated() { _core.ShowMessageConfigCreated(); }
		public void ShowMessageConfigCreationFailed() { _core.ShowMessageConfigCreationFailed(); }
		public void ShowMessageConfigReadFailed(Exception e) { _core.ShowMessageConfigReadFailed(e); }
		public List<string> GetIntegrityCheckerList() { return _core.GetIntegrityCheckerList(); }
		public string GetErrorReporterKey() { return _core.GetErrorReporterKey(); }
		public int[] GetCompleteDesktopSize() { return _core.GetCompleteDesktopSize(); }
		public bool IsUseNewMonitoring() { return _core.IsUseNewMonitoring(); }
		public int GetAuthType() { return _core.GetAuthType(); }
		public string GetMetricSuffix() { return _core.GetMetricSuffix(); }
		public bool UseEventLog() { return _core.UseEventLog(); }
		public bool AllowRestartWithoutWatcher() { return _core.AllowRestartWithoutWatcher(); }
		public Dictionary<string, object> GetExceptionCustomData() { return _core.GetExceptionCustomData(); }
	}

	[Collection("Monitoring")]
	public class MonitoringTests
	{
		readonly MonitorHub _hub;

		public MonitoringTests(MonitorHub hub)
		{
			_hub = hub;
		}

		static int Code(JObject reply)
		{
			return (int) reply["error"]["code"];
		}

		[Fact]
		public void ClientSendsInitOnConnectPingsAnswersRequestsAndReconnects()
		{
			var init = _hub.Message(m => (string) m["method"] == "init");
			Assert.Equal(Config.DeviceGuid, (string) init["params"]["deviceid"]);
			Assert.Equal("1001", (string) init["params"]["posid"]);
			Assert.True(TestEnv.WaitFor(() => _hub.Frames().Contains("2")), "no ping");
			Assert.Equal(Errors.NOT_SUPPORTED, Code(_hub.Call("nosuchmethod", null)));

			var connections = _hub.Connections;
			_hub.Drop();
			Assert.True(TestEnv.WaitFor(() => _hub.Connections == connections + 1 && _hub.Messages().Count(m => (string) m["method"] == "init") == _hub.Connections, 20000), "no reconnect with init");

			_hub.Mon.Stop();
			Assert.True(TestEnv.WaitFor(() => !_hub.Linked), "link left open after stop");
			_hub.Mon.Start();
			Assert.True(TestEnv.WaitFor(() => _hub.Connections == connections + 2 && _hub.Linked, 20000), "no connect after a new start");
		}

		[Fact]
		public void CommandsAnswerWithTheirResults()
		{
			Assert.Equal("reseted", (string) _hub.Call("resetcheques", null)["result"]["result"]);
			Assert.True((bool) _hub.Call("runtest", new { test = "interactorxmlreader" })["result"]["teststarted"]);
			var finished = _hub.Message(m => (string) m["method"] == "testfinished");
			Assert.Equal("interactorxmlreader", (string) finished["params"]["type"]);
			Assert.NotNull(finished["params"]["ops"]);
			Assert.Equal(Errors.INVALID_PARAMS, Code(_hub.Call("loadfile", new { url = "https://files.example.org/update.zip" })));
			Assert.Equal(Errors.WATCHER_NOT_RUNNING, Code(_hub.Call("update", null)));

			var log = new LogImpl("t2");
			PluginManager.RegisterMonitoringCommand("t2echo", new MonitoringCommandInfo(typeof(EchoCommand), AppDomain.CurrentDomain, log), "EchoCommand", log);
			try
			{
				Assert.Equal("pong", (string) _hub.Call("t2echo", null)["result"]["echo"]);
			}
			finally
			{
				((IDictionary) MonitorHub.Field(typeof(PluginManager), "_monitoringCommands").GetValue(null)).Remove("t2echo");
			}
		}

		[Fact]
		public void ReconfigureAndRestartStopQueuesThenRestart()
		{
			var creds = Config.ServiceCredentials;
			string posId = creds.PosId, secret = creds.PosSecretKey, key = creds.PosPublicKey;
			WithRestartRecorder(core =>
			{
				Assert.Equal(Errors.INVALID_PARAMS, Code(_hub.Call("reconfigure", new { publickey = "PUB2002" })));
				Assert.Equal("1001", creds.PosId);
				try
				{
					Assert.Equal("ok", (string) _hub.Call("reconfigure", new { posid = 2002, publickey = "PUB2002" })["result"]["reconfigure"]);
					Assert.True(TestEnv.WaitFor(() => core.Restarts == 1));
					Assert.False(core.QueuesRunningAtRestart);
					Assert.DoesNotContain("PUB2002", File.ReadAllText(AppPaths.GetCredentialsModelPath("CredentialsModel")));
					var saved = (CredentialsModel) CredentialsModel.Read("CredentialsModel");
					Assert.Equal("2002", saved.PosId);
					Assert.Equal("PUB2002", saved.PosPublicKey);
				}
				finally
				{
					creds.SetPosId(posId);
					creds.SetPosSecretKey(secret);
					creds.PosPublicKey = key;
					creds.Save();
				}
				Assert.Equal("ok", (string) _hub.Call("restart", null)["result"]["restarting"]);
				Assert.True(TestEnv.WaitFor(() => core.Restarts == 2));
			});
		}

		/// <summary>
		/// Restarter stops the service's queues before it restarts: only a spare inventory queue is
		/// there meanwhile, so the tests after this one still have the real ones.
		/// </summary>
		static void WithRestartRecorder(Action<RestartRecorder> body)
		{
			var core = InterfaceManager.Core;
			var chunked = ChunkedChequeSenderThread.Instance;
			var inventory = InventoryItemsSender.Instance;
			FieldInfo events = MonitorHub.Field(typeof(EventSenderThread), "_instance"), prices = MonitorHub.Field(typeof(PriceSenderThread), "_instance");
			object oldEvents = events.GetValue(null), oldPrices = prices.GetValue(null);
			var dir = Path.Combine(Path.GetTempPath(), "t2-" + Guid.NewGuid());
			var recorder = new RestartRecorder(core);
			InterfaceManager.Core = recorder;
			typeof(ChunkedChequeSenderThread).GetProperty("Instance").SetValue(null, null);
			events.SetValue(null, null);
			prices.SetValue(null, null);
			var spare = new InventoryItemsSender(dir, 1, 100);
			try
			{
				body(recorder);
			}
			finally
			{
				if (spare.IsRunning()) spare.Stop(5000);
				InterfaceManager.Core = core;
				typeof(ChunkedChequeSenderThread).GetProperty("Instance").SetValue(null, chunked);
				typeof(InventoryItemsSender).GetProperty("Instance").SetValue(null, inventory);
				events.SetValue(null, oldEvents);
				prices.SetValue(null, oldPrices);
				Directory.Delete(dir, true);
			}
		}
	}
}
