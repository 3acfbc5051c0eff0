/*
 * Holds the received packet and byte totals of one media receiver on top of the shared component
 * fields, converts them to and from JSON, and compares two snapshots. MediaStream.GetStats fills
 * the totals from its counters, and deserialization sets them key by key after the base class has
 * seen each key.
 */
namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Snapshot of one media receiver of a stream.
	/// </summary>
	public class MediaReceiverStats : MediaComponentStats, IEquivalent<MediaReceiverStats> {
		/// <summary>
		/// These are running totals, not deltas: MediaStream's receive counters only ever grow. The
		/// setters are internal, so code outside the assembly changes them only through
		/// deserialization.
		/// </summary>
		public long PacketsReceived { get; internal set; }

		public long BytesReceived { get; internal set; }

		public static string ToJson(MediaReceiverStats receiver) {
			return JsonSerializer.SerializeObject(receiver, (obj, jsonObject) => obj.SerializeProperties(jsonObject));
		}

		public static MediaReceiverStats FromJson(string receiverJson) {
			return JsonSerializer.DeserializeObject(receiverJson, () => new MediaReceiverStats(), (obj, key, valueJson) => obj.DeserializeProperties(key, valueJson));
		}

		public static string ToJsonArray(MediaReceiverStats[] receivers) {
			return JsonSerializer.SerializeObjectArray(receivers, ToJson);
		}

		public static MediaReceiverStats[] FromJsonArray(string receiversJson) {
			var receivers = JsonSerializer.DeserializeObjectArray(receiversJson, FromJson);
			return receivers == null ? null : receivers.ToArray();
		}

		protected override void SerializeProperties(System.Collections.Generic.Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			jsonObject["packetsReceived"] = JsonSerializer.SerializeLong(PacketsReceived);
			jsonObject["bytesReceived"] = JsonSerializer.SerializeLong(BytesReceived);
		}

		protected override void DeserializeProperties(string key, string valueJson) {
			base.DeserializeProperties(key, valueJson);
			if (key == "packetsReceived") {
				PacketsReceived = JsonSerializer.DeserializeLong(valueJson).Value;
			} else if (key == "bytesReceived") {
				BytesReceived = JsonSerializer.DeserializeLong(valueJson).Value;
			}
		}

		public bool IsEquivalent(MediaReceiverStats instance) {
			// True only when IsEquivalentComponent accepts the component fields and both totals
			// are equal; the totals are not compared at all when the components differ.
			return IsEquivalentComponent(instance) && instance.PacketsReceived == PacketsReceived && instance.BytesReceived == BytesReceived;
		}
	}
}
