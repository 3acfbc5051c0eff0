using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Snapshot of a connection: its transports and its audio, video and data streams.
	/// </summary>
	public class ConnectionStats : BaseStats {
		public TransportStats[] Transports { get; internal set; }

		public MediaStreamStats[] AudioStreams { get; internal set; }

		public MediaStreamStats[] VideoStreams { get; internal set; }

		public DataStreamStats DataStream { get; internal set; }

		public string ToJson() {
			return ToJson(this);
		}

		public static string ToJson(ConnectionStats connection) {
			return JsonSerializer.SerializeObject(connection, (obj, jsonObject) => obj.SerializeProperties(jsonObject));
		}

		public static ConnectionStats FromJson(string connectionJson) {
			return JsonSerializer.DeserializeObject(connectionJson, () => new ConnectionStats(), (obj, key, valueJson) => obj.DeserializeProperties(key, valueJson));
		}

		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			if (Transports != null) {
				jsonObject["transports"] = JsonSerializer.SerializeObjectArray(Transports, TransportStats.ToJson);
			}
			if (AudioStreams != null) {
				jsonObject["audioStreams"] = MediaStreamStats.ToJsonArray(AudioStreams);
			}
			if (VideoStreams != null) {
				jsonObject["videoStreams"] = MediaStreamStats.ToJsonArray(VideoStreams);
			}
			if (DataStream != null) {
				jsonObject["dataStream"] = DataStreamStats.ToJson(DataStream);
			}
		}

		protected override void DeserializeProperties(string key, string valueJson) {
			base.DeserializeProperties(key, valueJson);
			switch (key) {
				case "transports":
					var transports = JsonSerializer.DeserializeObjectArray(valueJson, TransportStats.FromJson);
					Transports = transports == null ? null : transports.ToArray();
					break;
				case "audioStreams":
					AudioStreams = MediaStreamStats.FromJsonArray(valueJson);
					break;
				case "videoStreams":
					VideoStreams = MediaStreamStats.FromJsonArray(valueJson);
					break;
				case "dataStream":
					DataStream = DataStreamStats.FromJson(valueJson);
					break;
			}
		}
	}
}
