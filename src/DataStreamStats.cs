/*
 * Holds a data stream's message and byte totals and turns them into JSON. ToJson hands the
 * serializer a callback that calls SerializeProperties, which lets StreamStats add its keys first
 * and then adds the four counters.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Snapshot of a data stream: messages and bytes over all its channels.
	/// </summary>
	public class DataStreamStats : StreamStats {
		public long MessagesSent { get; internal set; }

		public long BytesSent { get; internal set; }

		public long MessagesReceived { get; internal set; }

		public long BytesReceived { get; internal set; }

		public static string ToJson(DataStreamStats dataStream) {
			return JsonSerializer.SerializeObject(dataStream, (obj, jsonObject) => obj.SerializeProperties(jsonObject));
		}

		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			// Each counter is written even when it is zero.
			jsonObject["messagesSent"] = JsonSerializer.SerializeLong(MessagesSent);
			jsonObject["bytesSent"] = JsonSerializer.SerializeLong(BytesSent);
			jsonObject["messagesReceived"] = JsonSerializer.SerializeLong(MessagesReceived);
			jsonObject["bytesReceived"] = JsonSerializer.SerializeLong(BytesReceived);
		}
	}
}
