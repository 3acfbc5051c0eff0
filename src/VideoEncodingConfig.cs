/*
 * Holds one encoding's bitrate and scale and turns it to and from JSON, alone or as an array,
 * under the keys bitrate and scale.
 */
namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// One video encoding local media sends: its bitrate in kbps, and its size as a fraction of
    /// the source's width and height.
    /// </summary>
    public class VideoEncodingConfig {

        public int Bitrate { get; set; }

        /// <summary>
        /// Defaults to 1, full size, so JSON that has no scale key keeps the source's width and
        /// height.
        /// </summary>
        public double Scale { get; set; } = 1;

        public static string ToJson(VideoEncodingConfig config) {
            return JsonSerializer.SerializeObject(config, (c, jsonObject) => {
                jsonObject["bitrate"] = JsonSerializer.SerializeInteger(c.Bitrate);
                jsonObject["scale"] = JsonSerializer.SerializeDouble(c.Scale);
            });
        }

        public static VideoEncodingConfig FromJson(string json) {
            return JsonSerializer.DeserializeObject(json, () => new VideoEncodingConfig(), (c, key, valueJson) => {
                // Unknown keys are ignored, and a key missing from the JSON leaves that property
                // at its default.
                if (key == "bitrate") {
                    c.Bitrate = JsonSerializer.DeserializeInteger(valueJson).Value;
                } else if (key == "scale") {
                    c.Scale = JsonSerializer.DeserializeDouble(valueJson).Value;
                }
            });
        }

        public static string ToJsonArray(VideoEncodingConfig[] configs) {
            return JsonSerializer.SerializeObjectArray(configs, ToJson);
        }

        public static VideoEncodingConfig[] FromJsonArray(string json) {
            var configs = JsonSerializer.DeserializeObjectArray(json, FromJson);
            // A null result from the serializer passes through as null, not as an empty array.
            return configs == null ? null : configs.ToArray();
        }
    }
}
