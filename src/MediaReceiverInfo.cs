/*
 * Turns a receiver's current stats snapshot, plus the previous one when there is one, into a track
 * info and a report, and reads and writes the result as JSON. The snapshot constructor is the only
 * place Track and Report are derived; the JSON methods copy what is already set, adding "track"
 * and "report" keys to whatever the base Info writes.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// One media receiver of a stream: its track and its feedback counters, built from a current
	/// and an optional previous snapshot.
	/// </summary>
	public class MediaReceiverInfo : Info {
		public MediaTrackInfo Track { get; set; }

		public MediaReceiverReport Report { get; set; }

		public MediaReceiverInfo() {
		}

		/// <summary>
		/// stats must not be null, because its Id is read first; lastStats may be null, and then
		/// the track info gets no previous track either.
		/// </summary>
		public MediaReceiverInfo(MediaReceiverStats stats, MediaReceiverStats lastStats) {
			Id = stats.Id;
			if (stats.Track != null) {
				Track = new MediaTrackInfo(stats.Track, lastStats == null ? null : lastStats.Track);
			}
			Report = new MediaReceiverReport(stats, lastStats);
		}

		public static string ToJson(MediaReceiverInfo info) {
			return JsonSerializer.SerializeObject(info, (obj, jsonObject) => obj.SerializeProperties(jsonObject));
		}

		public static MediaReceiverInfo FromJson(string infoJson) {
			return JsonSerializer.DeserializeObject(infoJson, () => new MediaReceiverInfo(), (obj, key, valueJson) => obj.DeserializeProperties(key, valueJson));
		}

		public static string ToJsonArray(MediaReceiverInfo[] infos) {
			return JsonSerializer.SerializeObjectArray(infos, ToJson);
		}

		public static MediaReceiverInfo[] FromJsonArray(string infosJson) {
			var infos = JsonSerializer.DeserializeObjectArray(infosJson, FromJson);
			return infos == null ? null : infos.ToArray();
		}

		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			// A missing key means the property was null, so after a round trip a null Track or
			// Report is still null.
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
					Report = MediaReceiverReport.FromJson(valueJson);
					break;
			}
		}
	}
}
