/*
 * A bitrate request with the same shape as the notification: kbps plus an optional SSRC, with JSON
 * conversion for one request or an array of them.
 */
namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A bitrate request for the stream with the given SSRC, in kbps.
	/// </summary>
	public class BitrateRequest {
		/// <summary>
		/// The -1 default stands for no SSRC and suppresses the "ssrc" key when writing.
		/// </summary>
		public long SynchronizationSource { get; set; } = -1;

		public int Bitrate { get; set; }

		public static string ToJson(BitrateRequest bitrateRequest) {
			return JsonSerializer.SerializeObject(bitrateRequest, (obj, jsonObject) => {
				if (obj.SynchronizationSource != -1) {
					jsonObject["ssrc"] = JsonSerializer.SerializeLong(obj.SynchronizationSource);
				}
				jsonObject["bitrate"] = JsonSerializer.SerializeInteger(obj.Bitrate);
			});
		}

		public static BitrateRequest FromJson(string bitrateRequestJson) {
			return JsonSerializer.DeserializeObject(bitrateRequestJson, () => new BitrateRequest(), (obj, key, valueJson) => {
				// Unknown keys are skipped; a missing "ssrc" keeps -1, and a missing "bitrate"
				// leaves 0.
				if (key == "ssrc") {
					obj.SynchronizationSource = JsonSerializer.DeserializeLong(valueJson).Value;
				} else if (key == "bitrate") {
					obj.Bitrate = JsonSerializer.DeserializeInteger(valueJson).Value;
				}
			});
		}

		public static string ToJsonArray(BitrateRequest[] bitrateRequests) {
			return JsonSerializer.SerializeObjectArray(bitrateRequests, ToJson);
		}

		public static BitrateRequest[] FromJsonArray(string bitrateRequestsJson) {
			var bitrateRequests = JsonSerializer.DeserializeObjectArray(bitrateRequestsJson, FromJson);
			// Keeps null as null rather than returning an empty array.
			return bitrateRequests == null ? null : bitrateRequests.ToArray();
		}
	}
}
