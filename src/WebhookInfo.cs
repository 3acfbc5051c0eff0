/*
 * Records a webhook URL and an integer result and converts them to and from JSON, adding its two
 * keys to those of the Info base class.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	public class WebhookInfo : Info {
		
		public string Url { get; set; }
		public int Result { get; set; }

		public string ToJson() {
			return WebhookInfo.ToJson(this);
		}

		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			if (this.Url != null) {
				jsonObject["url"] = JsonSerializer.SerializeString(Url);
			}
			// Result is a plain int, so zero counts as not set and is omitted. A payload without a
			// result key leaves it at zero, so a zero result round-trips unchanged.
			if (this.Result != 0) {
				jsonObject["result"] = JsonSerializer.SerializeInteger(Result);
			}
		}

		protected override void DeserializeProperties(string key, string valueJson) {
			base.DeserializeProperties(key, valueJson);
			switch (key) {
				case "url":
					Url = JsonSerializer.DeserializeString(valueJson);
					break;
				case "result":
					Result = (int)JsonSerializer.DeserializeInteger(valueJson);
					break;
			}
		}

		public static string ToJson(WebhookInfo webhookInfo) {
			return JsonSerializer.SerializeObject(
				webhookInfo,
				(WebhookInfo info, Dictionary<string, string> dict) => info.SerializeProperties(dict)
			);
		}

		public static WebhookInfo FromJson(string webhookInfoJson) {
			return JsonSerializer.DeserializeObject(
				webhookInfoJson,
				() => new WebhookInfo(),
				(WebhookInfo info, string key, string value) => info.DeserializeProperties(key, value)
			);
		}
	}
}
