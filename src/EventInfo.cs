/*
 * Records an event's type, time and connection and maps it to and from JSON. ToJson and FromJson
 * hand the serializer the SerializeProperties and DeserializeProperties overrides, which layer
 * these keys over those of Info. The connection is nested as the JSON that ConnectionInfo
 * produces. Arrays go through the same per-item methods.
 */
using System;
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// One reported event: its type (see EventType), when it happened, and the connection it
	/// concerns.
	/// </summary>
	public class EventInfo : Info {
		public string Type { get; set; }

		public DateTime Timestamp { get; set; }

		public ConnectionInfo Connection { get; set; }

		public static string ToJson(EventInfo eventInfo) {
			return JsonSerializer.SerializeObject(eventInfo, (info, dict) => info.SerializeProperties(dict));
		}

		public static EventInfo FromJson(string eventInfoJson) {
			return JsonSerializer.DeserializeObject(eventInfoJson, () => new EventInfo(), (info, key, value) => info.DeserializeProperties(key, value));
		}

		public static string ToJsonArray(EventInfo[] eventInfos) {
			return JsonSerializer.SerializeObjectArray(eventInfos, ToJson);
		}

		public static EventInfo[] FromJsonArray(string eventInfosJson) {
			var eventInfos = JsonSerializer.DeserializeObjectArray(eventInfosJson, FromJson);
			return eventInfos == null ? null : eventInfos.ToArray();
		}

		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			if (Type != null) {
				jsonObject["type"] = JsonSerializer.SerializeString(Type);
			}
			// The timestamp is always written, as Unix milliseconds; a default Timestamp is
			// converted and written rather than skipped.
			jsonObject["timestamp"] = JsonSerializer.SerializeLong(UnixTimestamp.DateTimeToUnixMillis(Timestamp));
			if (Connection != null) {
				jsonObject["connection"] = Connection.ToJson();
			}
		}

		protected override void DeserializeProperties(string key, string valueJson) {
			// The base sees every key first, so Info reads its own keys before this switch passes
			// over them.
			base.DeserializeProperties(key, valueJson);
			switch (key) {
				case "type":
					Type = JsonSerializer.DeserializeString(valueJson);
					break;
				case "timestamp":
					Timestamp = UnixTimestamp.UnixMillisToDateTime(JsonSerializer.DeserializeLong(valueJson).Value);
					break;
				case "connection":
					Connection = ConnectionInfo.FromJson(valueJson);
					break;
			}
		}
	}
}
