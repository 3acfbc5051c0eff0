/*
 * Adds the sent packet and byte totals of one media sender to the shared component fields, with
 * JSON conversion and an equivalence check. MediaStream.GetStats builds it from the stream's send
 * counters, where every RTP packet sent counts and its bytes include the RTP header.
 */
namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Snapshot of one media sender of a stream.
	/// </summary>
	public class MediaSenderStats : MediaComponentStats, IEquivalent<MediaSenderStats> {
		public long PacketsSent { get; internal set; }

		public long BytesSent { get; internal set; }

		public static string ToJson(MediaSenderStats sender) {
			return JsonSerializer.SerializeObject(sender, (obj, jsonObject) => obj.SerializeProperties(jsonObject));
		}

		public static MediaSenderStats FromJson(string senderJson) {
			return JsonSerializer.DeserializeObject(senderJson, () => new MediaSenderStats(), (obj, key, valueJson) => obj.DeserializeProperties(key, valueJson));
		}

		public static string ToJsonArray(MediaSenderStats[] senders) {
			return JsonSerializer.SerializeObjectArray(senders, ToJson);
		}

		public static MediaSenderStats[] FromJsonArray(string sendersJson) {
			var senders = JsonSerializer.DeserializeObjectArray(sendersJson, FromJson);
			return senders == null ? null : senders.ToArray();
		}

		protected override void SerializeProperties(System.Collections.Generic.Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			// Both totals are written on every call, zero included, under camelCase keys that
			// DeserializeProperties matches exactly.
			jsonObject["packetsSent"] = JsonSerializer.SerializeLong(PacketsSent);
			jsonObject["bytesSent"] = JsonSerializer.SerializeLong(BytesSent);
		}

		protected override void DeserializeProperties(string key, string valueJson) {
			base.DeserializeProperties(key, valueJson);
			if (key == "packetsSent") {
				PacketsSent = JsonSerializer.DeserializeLong(valueJson).Value;
			} else if (key == "bytesSent") {
				BytesSent = JsonSerializer.DeserializeLong(valueJson).Value;
			}
		}

		public bool IsEquivalent(MediaSenderStats instance) {
			// Compares the component fields first and the two totals only if those agree; the
			// totals must match exactly.
			return IsEquivalentComponent(instance) && instance.PacketsSent == PacketsSent && instance.BytesSent == BytesSent;
		}
	}
}
