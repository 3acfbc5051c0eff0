namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// The RTCP feedback counters of a media sender as a delta against the previous stats.
	/// </summary>
	public class MediaSenderReport : MediaComponentReport {
		public MediaSenderReport() {
		}

		internal MediaSenderReport(MediaSenderStats stats, MediaSenderStats lastStats)
			: base(stats, lastStats) {
		}

		public string ToJson() {
			return JsonSerializer.SerializeObject(this, (obj, jsonObject) => obj.SerializeProperties(jsonObject));
		}

		public static MediaSenderReport FromJson(string reportJson) {
			return JsonSerializer.DeserializeObject(reportJson, () => new MediaSenderReport(), (obj, key, valueJson) => obj.DeserializeProperties(key, valueJson));
		}
	}
}
