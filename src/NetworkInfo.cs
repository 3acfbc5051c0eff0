/*
 * Holds lists of IP address strings and port numbers and converts them to and from JSON. It has no
 * base class here, so its SerializeProperties and DeserializeProperties are their own virtual
 * roots.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	public class NetworkInfo {

		public string[] IPAddresses { get; set; }
		public int[] Ports { get; set; }

		public string ToJson() {
			return NetworkInfo.ToJson(this);
		}

		public static string ToJson(NetworkInfo networkInfo) {
			return JsonSerializer.SerializeObject(
				networkInfo,
				(NetworkInfo info, Dictionary<string, string> dict) => info.SerializeProperties(dict)
			);
		}

		public static NetworkInfo FromJson(string networkInfoJson) {
			return JsonSerializer.DeserializeObject(
				networkInfoJson,
				() => new NetworkInfo(),
				(NetworkInfo info, string key, string value) => info.DeserializeProperties(key, value)
			);
		}

		/// <summary>
		/// The address key is spelled iPAddresses, and DeserializeProperties matches that spelling;
		/// changing one without the other breaks round-tripping.
		/// </summary>
		protected virtual void SerializeProperties(Dictionary<string, string> jsonObject) {
			if (this.IPAddresses != null) {
				jsonObject["iPAddresses"] = JsonSerializer.SerializeStringArray(this.IPAddresses);
			}
			if (this.Ports != null) {
				jsonObject["ports"] = JsonSerializer.SerializeIntegerArray(this.Ports);
			}
		}

		protected virtual void DeserializeProperties(string key, string valueJson) {
			switch (key) {
				case "iPAddresses":
					this.IPAddresses = JsonSerializer.DeserializeStringArray(valueJson);
					break;
				case "ports":
					this.Ports = JsonSerializer.DeserializeIntegerArray(valueJson);
					break;
			}
		}

	}
}
