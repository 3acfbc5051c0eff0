/*
 * Adds the stream's transport snapshot to the stream stats' JSON, nesting the TransportStats
 * object's own JSON under "transport", and reads it back.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Base for the stream snapshots: the transport the stream runs on.
	/// </summary>
	public abstract class StreamStats : BaseStats {
		public TransportStats Transport { get; internal set; }

		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			// A null transport leaves the key out, so an object read back from that JSON keeps
			// Transport null.
			if (Transport != null) {
				jsonObject["transport"] = TransportStats.ToJson(Transport);
			}
		}

		protected override void DeserializeProperties(string key, string valueJson) {
			base.DeserializeProperties(key, valueJson);
			if (key == "transport") {
				Transport = TransportStats.FromJson(valueJson);
			}
		}
	}
}
