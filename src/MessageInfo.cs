/*
 * Carries user, device and client identifiers plus a text message, and converts them to and from
 * JSON through JsonSerializer. ToJson hands the serializer a callback that fills a
 * key-to-JSON-text dictionary through SerializeProperties. FromJson supplies a factory and a
 * per-key callback that routes each key into DeserializeProperties. Both overrides call the Info
 * base versions first, so inherited fields travel with these four.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	public class MessageInfo : Info {

		public string UserId { get; set; }
		public string DeviceId { get; set; }
		public string ClientId { get; set; }
		public string Message { get; set; }

		/// <summary>
		/// Null properties are left out of the dictionary rather than written as JSON null, so they
		/// come back as absent keys.
		/// </summary>
		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			if (this.UserId != null) {
				jsonObject["userId"] = JsonSerializer.SerializeString(this.UserId);
			}
			if (this.DeviceId != null) {
				jsonObject["deviceId"] = JsonSerializer.SerializeString(this.DeviceId);
			}
			if (this.ClientId != null) {
				jsonObject["clientId"] = JsonSerializer.SerializeString(this.ClientId);
			}
			if (this.Message != null) {
				jsonObject["message"] = JsonSerializer.SerializeString(this.Message);
			}
		}

		/// <summary>
		/// Keys this switch does not name are ignored here, after the base class has had its chance
		/// to read them.
		/// </summary>
		protected override void DeserializeProperties(string key, string valueJson) {
			base.DeserializeProperties(key, valueJson);
			switch (key) {
				case "userId":
					this.UserId = JsonSerializer.DeserializeString(valueJson);
					break;
				case "deviceId":
					this.DeviceId = JsonSerializer.DeserializeString(valueJson);
					break;
				case "clientId":
					this.ClientId = JsonSerializer.DeserializeString(valueJson);
					break;
				case "message":
					this.Message = JsonSerializer.DeserializeString(valueJson);
					break;
			}
		}
		public string ToJson() {
			return MessageInfo.ToJson(this);
		}

		public static string ToJson(MessageInfo messageInfo) {
			return JsonSerializer.SerializeObject(
				messageInfo,
				(MessageInfo info, Dictionary<string, string> dict) => info.SerializeProperties(dict)
			);
		}

		public static MessageInfo FromJson(string messageInfoJson) {
			return JsonSerializer.DeserializeObject(
				messageInfoJson,
				() => new MessageInfo(),
				(MessageInfo info, string key, string value) => info.DeserializeProperties(key, value)
			);
		}
	}
}
