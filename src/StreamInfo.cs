using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Base for the stream models: the id of the transport the stream runs on.
	/// </summary>
	public abstract class StreamInfo : Info {
		public string TransportId { get; set; }

		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			if (TransportId != null) {
				jsonObject["transportId"] = JsonSerializer.SerializeString(TransportId);
			}
		}

		protected override void DeserializeProperties(string key, string valueJson) {
			base.DeserializeProperties(key, valueJson);
			if (key == "transportId") {
				TransportId = JsonSerializer.DeserializeString(valueJson);
			}
		}
	}
}
