using System.Text;

namespace TeldaDor.ServicePart.Monitor.TinySio {
	/// <summary>
	/// One Engine.IO packet. For Message packets the data is the socket.io event payload.
	/// </summary>
	public class Packet {
		private readonly byte[] _data;

		public PacketType Type { get; private set; }

		public Packet(PacketType type, byte[] data) {
			Type = type;
			_data = data;
		}

		public string StringData {
			get { return _data == null ? "" : Encoding.UTF8.GetString(_data); }
		}
	}
}
