namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// The RTCP feedback counters of a media receiver as a delta against the previous stats.
	/// </summary>
	public class MediaReceiverReport : MediaComponentReport {
		public MediaReceiverReport() {
		}

		internal MediaReceiverReport(MediaReceiverStats stats, MediaReceiverStats lastStats)
			: base(stats, lastStats) {
		}

		public string ToJson() {
			return JsonSerializer.SerializeObject(this, (obj, jsonObject) => obj.SerializeProperties(jsonObject));
		}

		public static MediaReceiverReport FromJson(string reportJson) {
			return JsonSerializer.DeserializeObject(reportJson, () => new MediaReceiverReport(), (obj, key, valueJson) => obj.DeserializeProperties(key, valueJson));
		}
	}
}
