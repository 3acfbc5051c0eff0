namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Snapshot of one media sender of a stream.
	/// </summary>
	public class MediaSenderStats : MediaComponentStats, IEquivalent<MediaSenderStats> {
		public string ToJson() {
			return ToJson(this);
		}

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

		public bool IsEquivalent(MediaSenderStats instance) {
			return IsEquivalentComponent(instance);
		}
	}
}
