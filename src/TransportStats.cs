/*
 * Carries the byte counters of one transport. It is serialized through the base properties plus
 * "bytesSent" and "bytesReceived", and, when RTCP runs on a separate transport, a nested
 * "rtcpTransport" object of the same shape.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Snapshot of one transport: bytes sent and received, and the transport that carries its
	/// RTCP when that is a different one.
	/// </summary>
	public class TransportStats : BaseStats {
		public long BytesSent { get; internal set; }

		public long BytesReceived { get; internal set; }

		public TransportStats RtcpTransport { get; internal set; }

		public static string ToJson(TransportStats transport) {
			return JsonSerializer.SerializeObject(transport, (obj, jsonObject) => obj.SerializeProperties(jsonObject));
		}

		public static TransportStats FromJson(string transportJson) {
			return JsonSerializer.DeserializeObject(transportJson, () => new TransportStats(), (obj, key, valueJson) => obj.DeserializeProperties(key, valueJson));
		}

		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			jsonObject["bytesSent"] = JsonSerializer.SerializeLong(BytesSent);
			jsonObject["bytesReceived"] = JsonSerializer.SerializeLong(BytesReceived);
			// A transport that carries its own RTCP points RtcpTransport at itself. Nesting it
			// would call ToJson on this same object again and again without end, so it is left
			// out.
			if (RtcpTransport != null && RtcpTransport != this) {
				jsonObject["rtcpTransport"] = ToJson(RtcpTransport);
			}
		}

		protected override void DeserializeProperties(string key, string valueJson) {
			base.DeserializeProperties(key, valueJson);
			switch (key) {
				case "bytesSent":
					// .Value throws InvalidOperationException when DeserializeLong yields no
					// value.
					BytesSent = JsonSerializer.DeserializeLong(valueJson).Value;
					break;
				case "bytesReceived":
					BytesReceived = JsonSerializer.DeserializeLong(valueJson).Value;
					break;
				case "rtcpTransport":
					// A transport that carried its own RTCP was written without this key, so it
					// reads back with RtcpTransport null instead of pointing to itself.
					RtcpTransport = FromJson(valueJson);
					break;
			}
		}
	}
}
