/*
 * Describes a negotiated media format and maps it to and from a JSON object. Each field is written
 * only when set: a non-null name and parameters, and a nonzero clock rate and channel count.
 * IsEquivalent, from IEquivalent, lets callers match two instances by value. Arrays go through the
 * per-item ToJson and FromJson.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A media format as negotiated: codec name, clock rate, channel count (audio only) and the
	/// format parameters.
	/// </summary>
	public class FormatInfo : IEquivalent<FormatInfo> {
		public string Name { get; set; }

		public int ClockRate { get; set; }

		public int ChannelCount { get; set; }

		public string Parameters { get; set; }

		public FormatInfo() {
		}

		public FormatInfo(string name, int clockRate, int channelCount) {
			Name = name;
			ClockRate = clockRate;
			ChannelCount = channelCount;
		}

		/// <summary>
		/// Names compare without regard to case ("VP8" and "vp8" are one format); clock rate and
		/// channel count must match; parameters are not compared.
		/// </summary>
		public bool IsEquivalent(FormatInfo format) {
			// Example: "opus"/48000/2 matches "OPUS"/48000/2 even when their parameters differ,
			// but it does not match "opus"/48000/1. A null argument yields false.
			return format != null
				&& string.Equals(Name, format.Name, System.StringComparison.OrdinalIgnoreCase)
				&& ClockRate == format.ClockRate
				&& ChannelCount == format.ChannelCount;
		}

		public static string ToJson(FormatInfo formatInfo) {
			return JsonSerializer.SerializeObject(formatInfo, (info, jsonObject) => {
				if (info.Name != null) {
					jsonObject["name"] = JsonSerializer.SerializeString(info.Name);
				}
				// A zero clock rate is left out the same way.
				if (info.ClockRate != 0) {
					jsonObject["clockRate"] = JsonSerializer.SerializeInteger(info.ClockRate);
				}
				// A channel count of 0, as for video, is left out. It reads back as 0, since the
				// new instance starts there.
				if (info.ChannelCount != 0) {
					jsonObject["channelCount"] = JsonSerializer.SerializeInteger(info.ChannelCount);
				}
				if (info.Parameters != null) {
					jsonObject["parameters"] = JsonSerializer.SerializeString(info.Parameters);
				}
			});
		}

		public static FormatInfo FromJson(string formatInfoJson) {
			return JsonSerializer.DeserializeObject(formatInfoJson, () => new FormatInfo(), (info, key, valueJson) => {
				switch (key) {
					case "name":
						info.Name = JsonSerializer.DeserializeString(valueJson);
						break;
					case "clockRate":
						info.ClockRate = JsonSerializer.DeserializeInteger(valueJson).Value;
						break;
					case "channelCount":
						info.ChannelCount = JsonSerializer.DeserializeInteger(valueJson).Value;
						break;
					case "parameters":
						info.Parameters = JsonSerializer.DeserializeString(valueJson);
						break;
				}
			});
		}

		public static string ToJsonArray(FormatInfo[] formatInfos) {
			return JsonSerializer.SerializeObjectArray(formatInfos, ToJson);
		}

		public static FormatInfo[] FromJsonArray(string formatInfosJson) {
			var formatInfos = JsonSerializer.DeserializeObjectArray(formatInfosJson, FromJson);
			// A null list from the serializer stays null.
			return formatInfos == null ? null : formatInfos.ToArray();
		}
	}
}
