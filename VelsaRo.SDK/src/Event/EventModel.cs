using System.Collections.Generic;
using ProtoBuf;

namespace VelsaRo.SDK.Event
{
	/// <summary>
	/// An event for registerEvent; queued on disk with protobuf-net.
	/// </summary>
	[ProtoContract]
	public class EventModel
	{
		[ProtoMember(1)]
		public string Name { get; set; }

		/// <summary>
		/// Unix time, seconds.
		/// </summary>
		[ProtoMember(2)]
		public long Ts { get; set; }

		[ProtoMember(3)]
		public List<EventParamModel> Params { get; set; } = new List<EventParamModel>();
	}

	[ProtoContract]
	public class EventParamModel
	{
		[ProtoMember(1)]
		public string Name { get; set; }

		[ProtoMember(2)]
		public string Value { get; set; }
	}
}
