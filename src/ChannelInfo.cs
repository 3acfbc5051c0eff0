/*
 * ChannelInfo adds an application ID, a recording flag and a nested channel report to the shared
 * Info fields. Its serialize and deserialize overrides call the base class first, then handle
 * their own keys. The static ToJson and FromJson pass these overrides to JsonSerializer.
 */
using System;
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary />
	public class ChannelInfo : Info {
		/// <summary />
		public string ApplicationId { get; set; }
		/// <summary />
		public bool Recording { get; set; }
		/// <summary />
		public ChannelReport Report { get; set; }

		/// <summary />
		public string ToJson() {
			return ToJson(this);
		}
		/// <summary />
		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			// The base keys go in first. A base key with the same name would then be overwritten
			// by this class.
			base.SerializeProperties(jsonObject);
			if (ApplicationId != null) {
				jsonObject["applicationId"] = JsonSerializer.SerializeString(ApplicationId);
			}
			// Recording is written only when true. A missing key after a round trip means false.
			if (Recording) {
				jsonObject["recording"] = JsonSerializer.SerializeBoolean(true);
			}
			if (Report != null) {
				// The report is nested through ChannelReport's own serializer, not flattened into
				// this object.
				jsonObject["report"] = ChannelReport.ToJson(Report);
			}
		}

		/// <summary />
		protected override void DeserializeProperties(string key, string valueJson) {
			// The base class sees every key, including the three handled below.
			base.DeserializeProperties(key, valueJson);
			if (key == "applicationId") {
				ApplicationId = JsonSerializer.DeserializeString(valueJson);
			}
			else if (key == "recording") {
				Recording = (JsonSerializer.DeserializeBoolean(valueJson)).Value;
			}
			else if (key == "report") {
				Report = ChannelReport.FromJson(valueJson);
			}
		}

		/// <summary />
		public static string ToJson(ChannelInfo channel) {
			return JsonSerializer.SerializeObject(channel, (info, dict) => info.SerializeProperties(dict));
		}

		/// <summary />
		public static ChannelInfo FromJson(string channelInfoJson) {
			return JsonSerializer.DeserializeObject(channelInfoJson, () => new ChannelInfo(), (info, key, value) => info.DeserializeProperties(key, value));
		}
	}
}
