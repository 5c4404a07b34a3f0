using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using TeldaDor.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TeldaDor.ServicePart.Monitor.TinySio {
	/// <summary>
	/// Minimal socket.io client (Engine.IO v3 over a websocket) on a background thread: sends a
	/// ping every pingInterval, hands each event payload to onPacket and reconnects when the link
	/// drops, until Stop. Outgoing messages go out as the event "message" with the data as a string.
	/// </summary>
	public class SioController {
		private const int ReconnectDelayMs = 5000;

		private readonly Uri _socketUri;
		private readonly Action<Packet> _onPacket;
		private readonly Action _onConnect;
		private readonly object _sendLock = new object();
		private ClientWebSocket _socket;
		private volatile bool _connected;
		private volatile object _run;

		public SioController(Uri uri, Action<Packet> onPacket, Action onConnect) {
			// monitor_url may already end with the socket.io path.
			var path = uri.AbsolutePath.TrimEnd('/');
			if (!path.EndsWith("/socket.io")) path += "/socket.io";
			_socketUri = new Uri((uri.Scheme == Uri.UriSchemeHttps ? "wss://" : "ws://") + uri.Authority + path +
				"/?EIO=3&transport=websocket");
			_onPacket = onPacket;
			_onConnect = onConnect;
		}

		public bool Connected() {
			return _connected;
		}

		public void Start() {
			var run = _run = new object();
			new Thread(() => Run(run)) { IsBackground = true, Name = "SioController" }.Start();
		}

		/// <summary>
		/// Closes the link and ends the reconnect loop; Start connects again.
		/// </summary>
		public void Stop() {
			_run = null;
			lock (_sendLock) {
				if (_socket != null) _socket.Abort();
			}
		}

		public void Write(Packet packet) {
			var text = packet.Type == PacketType.Message
				? "42" + JsonConvert.SerializeObject(new object[] {"message", packet.StringData})
				: (int) packet.Type + packet.StringData;
			lock (_sendLock) {
				_socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true,
					CancellationToken.None).Wait();
			}
		}

		private void Run(object run) {
			while (_run == run) {
				try {
					Connect(run);
				} catch (Exception e) {
					Log.Error(this, "Monitoring link error: " + e.GetBaseException().Message);
				}
				if (_run == run) Thread.Sleep(ReconnectDelayMs);
			}
		}

		private void Connect(object run) {
			var socket = new ClientWebSocket();
			Timer pingTimer = null;
			try {
				Log.Info(this, "Connecting to " + _socketUri);
				socket.ConnectAsync(_socketUri, CancellationToken.None).Wait();
				lock (_sendLock) {
					if (_run != run) return;
					_socket = socket;
				}
				string text;
				while ((text = Receive(socket)) != null) {
					if (text.StartsWith("0")) {
						var interval = (int) JObject.Parse(text.Substring(1))["pingInterval"];
						pingTimer = new Timer(_ => {
							try {
								Write(new Packet(PacketType.Ping, null));
							} catch (Exception) {
								socket.Abort();
							}
						}, null, interval, interval);
					} else if (text == "40") {
						Log.Info(this, "Monitoring connected");
						_connected = true;
						_onConnect();
					} else if (text.StartsWith("42")) {
						_onPacket(new Packet(PacketType.Message, Encoding.UTF8.GetBytes(text.Substring(2))));
					} else if (text.StartsWith("41") || text.StartsWith("1")) {
						break;
					}
				}
				Log.Info(this, "Monitoring disconnected");
			} finally {
				_connected = false;
				if (pingTimer != null) pingTimer.Dispose();
				socket.Dispose();
			}
		}

		/// <summary>
		/// One whole text message, or null when the server closes the socket.
		/// </summary>
		private static string Receive(ClientWebSocket socket) {
			var buffer = new ArraySegment<byte>(new byte[8192]);
			using (var data = new MemoryStream()) {
				WebSocketReceiveResult result;
				do {
					result = socket.ReceiveAsync(buffer, CancellationToken.None).Result;
					if (result.MessageType == WebSocketMessageType.Close) return null;
					data.Write(buffer.Array, 0, result.Count);
				} while (!result.EndOfMessage);
				return Encoding.UTF8.GetString(data.ToArray());
			}
		}
	}
}
