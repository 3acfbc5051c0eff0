/*
 * Describes one network interface, with its type, address, mask and adapter speed, and converts
 * single instances or arrays to and from JSON. The static ToJson and FromJson pass per-instance
 * callbacks into JsonSerializer. The array helpers reuse those two methods for each element.
 */
using System;
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	public class NetworkInterfaceInfo : Info {

		public string Type { get; set; }
		public string IPAddress { get; set; }
		public string Mask { get; set; }
		public long AdapterSpeed { get; set; }

		public string ToJson() {
			return NetworkInterfaceInfo.ToJson(this);
		}

		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			if (this.Type != null) {
				jsonObject["type"] = JsonSerializer.SerializeString(this.Type);
			}
			if (this.IPAddress != null) {
				jsonObject["ipAddress"] = JsonSerializer.SerializeString(this.IPAddress);
			}
			if (this.Mask != null) {
				jsonObject["mask"] = JsonSerializer.SerializeString(this.Mask);
			}
			// AdapterSpeed is a plain long, so zero doubles as not set: a speed of 0 is omitted
			// from the JSON and still comes back as 0 after a round trip, because that is the
			// default.
			if (this.AdapterSpeed != 0) {
				jsonObject["adapterSpeed"] = JsonSerializer.SerializeLong(this.AdapterSpeed);
			}
		}

		protected override void DeserializeProperties(string key, string valueJson) {
			base.DeserializeProperties(key, valueJson);
			switch (key) {
				case "type":
					this.Type = JsonSerializer.DeserializeString(valueJson);
					break;
				case "ipAddress":
					this.IPAddress = JsonSerializer.DeserializeString(valueJson);
					break;
				case "mask":
					this.Mask = JsonSerializer.DeserializeString(valueJson);
					break;
				case "adapterSpeed":
					this.AdapterSpeed = (long)JsonSerializer.DeserializeLong(valueJson);
					break;
			}
		}

		public static string ToJson(NetworkInterfaceInfo networkInterfaceInfo) {
			return JsonSerializer.SerializeObject(
				networkInterfaceInfo,
				(NetworkInterfaceInfo info, Dictionary<string, string> dict) => info.SerializeProperties(dict)
			);
		}

		public static NetworkInterfaceInfo FromJson(string networkInterfaceInfoJson) {
			return JsonSerializer.DeserializeObject(
				networkInterfaceInfoJson,
				() => new NetworkInterfaceInfo(),
				(NetworkInterfaceInfo info, string key, string value) => info.DeserializeProperties(key, value)
			);
		}

		/// <summary>
		/// Each element is written by the single-instance ToJson, passed as a method group.
		/// </summary>
		public static string ToJsonArray(NetworkInterfaceInfo[] networkInterfaceInfos) {
			return JsonSerializer.SerializeObjectArray(networkInterfaceInfos, ToJson);
		}

		public static NetworkInterfaceInfo[] FromJsonArray(string networkInterfaceInfosJson) {
			var networkInterfaceInfos = JsonSerializer.DeserializeObjectArray(networkInterfaceInfosJson, FromJson);
			// A null result from the array deserializer is passed through as null rather than
			// turned into an empty array, so callers must handle both.
			if (networkInterfaceInfos == null) {
				return null;
			}
			return networkInterfaceInfos.ToArray();
		}
	}
}
