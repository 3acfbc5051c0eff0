/*
 * Turns a sender's current stats snapshot, and the previous one if any, into a track info and a
 * report, and maps the result to and from JSON. Track and Report are derived only in the snapshot
 * constructor. Serialization writes "track" and "report" only when they are set, and
 * deserialization fills them back from those keys after the base Info has seen each key.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// One media sender of a stream: its track and its feedback counters, built from a current
	/// and an optional previous snapshot.
	/// </summary>
	public class MediaSenderInfo : Info {
		public MediaTrackInfo Track { get; set; }

		public MediaSenderReport Report { get; set; }

		public MediaSenderInfo() {
		}

		/// <summary>
		/// Id comes from the current snapshot; a null lastStats is allowed and is passed on as null
		/// to both the track info and the report.
		/// </summary>
		public MediaSenderInfo(MediaSenderStats stats, MediaSenderStats lastStats) {
			Id = stats.Id;
			if (stats.Track != null) {
				Track = new MediaTrackInfo(stats.Track, lastStats == null ? null : lastStats.Track);
			}
			Report = new MediaSenderReport(stats, lastStats);
		}

		public static string ToJson(MediaSenderInfo info) {
			return JsonSerializer.SerializeObject(info, (obj, jsonObject) => obj.SerializeProperties(jsonObject));
		}

		public static MediaSenderInfo FromJson(string infoJson) {
			return JsonSerializer.DeserializeObject(infoJson, () => new MediaSenderInfo(), (obj, key, valueJson) => obj.DeserializeProperties(key, valueJson));
		}

		public static string ToJsonArray(MediaSenderInfo[] infos) {
			return JsonSerializer.SerializeObjectArray(infos, ToJson);
		}

		/// <summary>
		/// Passes a null result through as null rather than converting it to an array.
		/// </summary>
		public static MediaSenderInfo[] FromJsonArray(string infosJson) {
			var infos = JsonSerializer.DeserializeObjectArray(infosJson, FromJson);
			return infos == null ? null : infos.ToArray();
		}

		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			if (Track != null) {
				jsonObject["track"] = Track.ToJson();
			}
			if (Report != null) {
				jsonObject["report"] = Report.ToJson();
			}
		}

		protected override void DeserializeProperties(string key, string valueJson) {
			base.DeserializeProperties(key, valueJson);
			switch (key) {
				case "track":
					Track = MediaTrackInfo.FromJson(valueJson);
					break;
				case "report":
					Report = MediaSenderReport.FromJson(valueJson);
					break;
			}
		}
	}
}
