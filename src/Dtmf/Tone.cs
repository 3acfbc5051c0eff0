/*
 * Carries one DTMF tone and maps it to and from a JSON object with keys "value" and "duration";
 * arrays go through the same per-item ToJson and FromJson.
 */
namespace VALMEBEX.LiveSwitch.Dtmf {
	/// <summary>
	/// A DTMF tone: its value ("0"-"9", "*", "#", "A"-"D") and its duration in milliseconds.
	/// </summary>
	public class Tone {
		public string Value { get; set; }

		public int Duration { get; set; }

		public Tone() {
		}

		public Tone(string value, int duration) {
			Value = value;
			Duration = duration;
		}

		public string ToJson() {
			return ToJson(this);
		}

		public static string ToJson(Tone tone) {
			return JsonSerializer.SerializeObject(tone, (obj, jsonObject) => {
				if (obj.Value != null) {
					jsonObject["value"] = JsonSerializer.SerializeString(obj.Value);
				}
				// Duration is always written, so a zero duration reads back as 0.
				jsonObject["duration"] = JsonSerializer.SerializeInteger(obj.Duration);
			});
		}

		public static Tone FromJson(string toneJson) {
			return JsonSerializer.DeserializeObject(toneJson, () => new Tone(), (obj, key, valueJson) => {
				if (key == "value") {
					obj.Value = JsonSerializer.DeserializeString(valueJson);
				} else if (key == "duration") {
					// Reading .Value assumes the duration parsed to a number.
					obj.Duration = JsonSerializer.DeserializeInteger(valueJson).Value;
				}
			});
		}

		public static string ToJsonArray(Tone[] tones) {
			return JsonSerializer.SerializeObjectArray(tones, ToJson);
		}

		public static Tone[] FromJsonArray(string tonesJson) {
			var tones = JsonSerializer.DeserializeObjectArray(tonesJson, FromJson);
			// A null list from the serializer comes back as null, not as an empty array.
			return tones == null ? null : tones.ToArray();
		}
	}
}
