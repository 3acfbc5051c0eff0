namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Snapshot of one media receiver of a stream.
	/// </summary>
	public class MediaReceiverStats : MediaComponentStats, IEquivalent<MediaReceiverStats> {
		public string ToJson() {
			return ToJson(this);
		}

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

		public bool IsEquivalent(MediaReceiverStats instance) {
			return IsEquivalentComponent(instance);
		}
	}
}
