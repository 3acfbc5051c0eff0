/*
 * Describes one encoding of a stream and maps it to and from a JSON object. ToJson writes a key
 * only when its property differs from its unset value: null for the rid, -1 for the SSRC, 0 for
 * the numbers and false for Deactivated. FromJson starts from a fresh instance with the same
 * defaults, so keys left out read back as unset. The array methods apply these per item.
 */
namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// One encoding of a stream: its RTP stream id and SSRC, bitrate, frame size and rate, and
	/// whether it is turned off. Unset numbers (0, -1 for the SSRC) are left out of the JSON.
	/// </summary>
	public class EncodingInfo {
		public string RtpStreamId { get; set; }

		/// <summary>
		/// A long holds any unsigned 32-bit SSRC. The value -1 lies outside that range, so it marks
		/// the SSRC as unset. ToJson compares against the same -1, so both must change together.
		/// </summary>
		public long SynchronizationSource { get; set; } = -1;

		public int Bitrate { get; set; }

		public int FrameWidth { get; set; }

		public int FrameHeight { get; set; }

		public double FrameRate { get; set; }

		public bool Deactivated { get; set; }

		public string ToJson() {
			return ToJson(this);
		}

		public static string ToJson(EncodingInfo encodingInfo) {
			return JsonSerializer.SerializeObject(encodingInfo, (info, jsonObject) => {
				if (info.RtpStreamId != null) {
					jsonObject["rid"] = JsonSerializer.SerializeString(info.RtpStreamId);
				}
				if (info.SynchronizationSource != -1) {
					jsonObject["ssrc"] = JsonSerializer.SerializeLong(info.SynchronizationSource);
				}
				if (info.Bitrate != 0) {
					jsonObject["bitrate"] = JsonSerializer.SerializeInteger(info.Bitrate);
				}
				if (info.FrameWidth != 0) {
					jsonObject["frameWidth"] = JsonSerializer.SerializeInteger(info.FrameWidth);
				}
				if (info.FrameHeight != 0) {
					jsonObject["frameHeight"] = JsonSerializer.SerializeInteger(info.FrameHeight);
				}
				// This is an exact comparison of a double with 0, so any nonzero rate is written,
				// however small.
				if (info.FrameRate != 0) {
					jsonObject["frameRate"] = JsonSerializer.SerializeDouble(info.FrameRate);
				}
				// Only true is written, since false is what a fresh instance already holds.
				if (info.Deactivated) {
					jsonObject["deactivated"] = JsonSerializer.SerializeBoolean(info.Deactivated);
				}
			});
		}

		public static EncodingInfo FromJson(string encodingInfoJson) {
			return JsonSerializer.DeserializeObject(encodingInfoJson, () => new EncodingInfo(), (info, key, valueJson) => {
				switch (key) {
					case "rid":
						info.RtpStreamId = JsonSerializer.DeserializeString(valueJson);
						break;
					case "ssrc":
						// An ssrc key read back replaces the -1 default.
						info.SynchronizationSource = JsonSerializer.DeserializeLong(valueJson).Value;
						break;
					case "bitrate":
						info.Bitrate = JsonSerializer.DeserializeInteger(valueJson).Value;
						break;
					case "frameWidth":
						info.FrameWidth = JsonSerializer.DeserializeInteger(valueJson).Value;
						break;
					case "frameHeight":
						info.FrameHeight = JsonSerializer.DeserializeInteger(valueJson).Value;
						break;
					case "frameRate":
						info.FrameRate = JsonSerializer.DeserializeDouble(valueJson).Value;
						break;
					case "deactivated":
						info.Deactivated = JsonSerializer.DeserializeBoolean(valueJson).Value;
						break;
				}
			});
		}

		public static string ToJsonArray(EncodingInfo[] encodingInfos) {
			return JsonSerializer.SerializeObjectArray(encodingInfos, ToJson);
		}

		public static EncodingInfo[] FromJsonArray(string encodingInfosJson) {
			var encodingInfos = JsonSerializer.DeserializeObjectArray(encodingInfosJson, FromJson);
			return encodingInfos == null ? null : encodingInfos.ToArray();
		}
	}
}
