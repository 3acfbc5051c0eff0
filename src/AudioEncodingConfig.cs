/*
 * Keeps the bitrate of one audio encoding and moves it to and from JSON, one at a time or as an
 * array. The array methods run ToJson and FromJson on each element, so "bitrate" is the only key
 * written or read.
 */
namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// One audio encoding local media sends: its bitrate in kbps.
    /// </summary>
    public class AudioEncodingConfig {

        public int Bitrate { get; set; }

        public static string ToJson(AudioEncodingConfig config) {
            return JsonSerializer.SerializeObject(config, (c, jsonObject) => {
                jsonObject["bitrate"] = JsonSerializer.SerializeInteger(c.Bitrate);
            });
        }

        public static AudioEncodingConfig FromJson(string json) {
            return JsonSerializer.DeserializeObject(json, () => new AudioEncodingConfig(), (c, key, valueJson) => {
                // Keys other than "bitrate" are skipped, so extra fields leave the config
                // unchanged.
                if (key == "bitrate") {
                    c.Bitrate = JsonSerializer.DeserializeInteger(valueJson).Value;
                }
            });
        }

        public static string ToJsonArray(AudioEncodingConfig[] configs) {
            return JsonSerializer.SerializeObjectArray(configs, ToJson);
        }

        public static AudioEncodingConfig[] FromJsonArray(string json) {
            var configs = JsonSerializer.DeserializeObjectArray(json, FromJson);
            // A null list from the deserializer comes back as null, not as an empty array.
            return configs == null ? null : configs.ToArray();
        }
    }
}
