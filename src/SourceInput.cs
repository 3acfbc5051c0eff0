/*
 * Names one input of a source by id and display name, and turns it into a JSON object with "id"
 * and "name" keys and back. ToJsonArray hands ToJson to the serializer to write a JSON array of
 * inputs.
 */
namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// One input a source can capture from, such as a camera or a microphone.
    /// </summary>
    public class SourceInput {

        public string Id { get; set; }

        public string Name { get; set; }

        public SourceInput(string id, string name) {
            Id = id;
            Name = name;
        }

        public static string ToJson(SourceInput input) {
            return JsonSerializer.SerializeObject(input, (value, jsonObject) => {
                jsonObject["id"] = JsonSerializer.SerializeString(value.Id);
                jsonObject["name"] = JsonSerializer.SerializeString(value.Name);
            });
        }

        public static SourceInput FromJson(string json) {
            // Deserializing starts from a SourceInput with both properties null and fills only the
            // keys it knows. A missing key leaves its property null, and other keys are ignored.
            return JsonSerializer.DeserializeObject(json, () => new SourceInput(null, null), (value, key, valueJson) => {
                if (key == "id") {
                    value.Id = JsonSerializer.DeserializeString(valueJson);
                } else if (key == "name") {
                    value.Name = JsonSerializer.DeserializeString(valueJson);
                }
            });
        }

        public static string ToJsonArray(SourceInput[] inputs) {
            return JsonSerializer.SerializeObjectArray(inputs, ToJson);
        }
    }
}
