/*
 * Holds a bitrate in kbps, optionally tied to one SSRC, and converts it to and from JSON, singly
 * or in arrays built from the single-item methods.
 */
namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A bitrate notification for the stream with the given SSRC, in kbps.
	/// </summary>
	public class BitrateNotification {
		/// <summary>
		/// -1 means no SSRC, and it is also what keeps the "ssrc" key out of the JSON.
		/// </summary>
		public long SynchronizationSource { get; set; } = -1;

		public int Bitrate { get; set; }

		public static string ToJson(BitrateNotification bitrateNotification) {
			return JsonSerializer.SerializeObject(bitrateNotification, (obj, jsonObject) => {
				// With no SSRC the output is just {"bitrate":n}; reading that back leaves
				// SynchronizationSource at -1.
				if (obj.SynchronizationSource != -1) {
					jsonObject["ssrc"] = JsonSerializer.SerializeLong(obj.SynchronizationSource);
				}
				jsonObject["bitrate"] = JsonSerializer.SerializeInteger(obj.Bitrate);
			});
		}

		public static BitrateNotification FromJson(string bitrateNotificationJson) {
			return JsonSerializer.DeserializeObject(bitrateNotificationJson, () => new BitrateNotification(), (obj, key, valueJson) => {
				if (key == "ssrc") {
					obj.SynchronizationSource = JsonSerializer.DeserializeLong(valueJson).Value;
				} else if (key == "bitrate") {
					obj.Bitrate = JsonSerializer.DeserializeInteger(valueJson).Value;
				}
			});
		}

		public static string ToJsonArray(BitrateNotification[] bitrateNotifications) {
			return JsonSerializer.SerializeObjectArray(bitrateNotifications, ToJson);
		}

		public static BitrateNotification[] FromJsonArray(string bitrateNotificationsJson) {
			var bitrateNotifications = JsonSerializer.DeserializeObjectArray(bitrateNotificationsJson, FromJson);
			// A null list passes through as null.
			return bitrateNotifications == null ? null : bitrateNotifications.ToArray();
		}
	}
}
