/*
 * Names one output of a sink by id and display name, and turns it into a JSON object with "id" and
 * "name" keys and back. ToJsonArray hands ToJson to the serializer to write a JSON array of
 * outputs.
 */
namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// One output a sink can render to, such as a speaker.
    /// </summary>
    public class SinkOutput {

        public string Id { get; set; }

        public string Name { get; set; }

        public SinkOutput(string id, string name) {
            Id = id;
            Name = name;
        }

        public static string ToJson(SinkOutput output) {
            return JsonSerializer.SerializeObject(output, (value, jsonObject) => {
                jsonObject["id"] = JsonSerializer.SerializeString(value.Id);
                jsonObject["name"] = JsonSerializer.SerializeString(value.Name);
            });
        }

        public static SinkOutput FromJson(string json) {
            // Deserializing starts from a SinkOutput with both properties null and fills only the
            // keys it knows. A missing key leaves its property null, and other keys are ignored.
            return JsonSerializer.DeserializeObject(json, () => new SinkOutput(null, null), (value, key, valueJson) => {
                if (key == "id") {
                    value.Id = JsonSerializer.DeserializeString(valueJson);
                } else if (key == "name") {
                    value.Name = JsonSerializer.DeserializeString(valueJson);
                }
            });
        }

        public static string ToJsonArray(SinkOutput[] outputs) {
            return JsonSerializer.SerializeObjectArray(outputs, ToJson);
        }
    }
}
