/*
 * Turns a connection snapshot into JSON. ToJson hands the serializer a callback into
 * SerializeProperties, which fills a map from each key to JSON text the child serializers have
 * already produced, with the base fields first.
 */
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

		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			// Base fields go in first, so a key set below with the same name would replace the
			// base value.
			base.SerializeProperties(jsonObject);
			// A null collection or stream is left out of the output instead of being written as
			// null.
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
	}
}
