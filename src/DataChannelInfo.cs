/*
 * Holds a data channel's label, options, state and its message and byte counts as plain settable
 * values, and writes them out as JSON. ToJson gives the serializer a callback into
 * SerializeProperties, which adds the base fields and then one JSON text per key.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A data channel: its label, options, state, and the messages and bytes it has carried.
	/// </summary>
	public class DataChannelInfo : Info {
		public string Label { get; set; }

		public bool Ordered { get; set; }

		public string Subprotocol { get; set; }

		/// <summary>
		/// Kept as text, such as "Connected", because DataChannel.Info fills it from the channel's
		/// state enum with ToString.
		/// </summary>
		public string State { get; set; }

		public long MessagesSent { get; set; }

		public long BytesSent { get; set; }

		public long MessagesReceived { get; set; }

		public long BytesReceived { get; set; }

		public string ToJson() {
			return JsonSerializer.SerializeObject(this, (info, jsonObject) => info.SerializeProperties(jsonObject));
		}

		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			jsonObject["label"] = JsonSerializer.SerializeString(Label);
			jsonObject["ordered"] = JsonSerializer.SerializeBoolean(Ordered);
			// Subprotocol is the only key left out when null; every other key is always written.
			if (Subprotocol != null) {
				jsonObject["subprotocol"] = JsonSerializer.SerializeString(Subprotocol);
			}
			jsonObject["state"] = JsonSerializer.SerializeString(State);
			jsonObject["messagesSent"] = JsonSerializer.SerializeLong(MessagesSent);
			jsonObject["bytesSent"] = JsonSerializer.SerializeLong(BytesSent);
			jsonObject["messagesReceived"] = JsonSerializer.SerializeLong(MessagesReceived);
			jsonObject["bytesReceived"] = JsonSerializer.SerializeLong(BytesReceived);
		}
	}
}
