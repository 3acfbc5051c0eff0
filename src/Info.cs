using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Base for the descriptive models: a report that carries an id, written as "id".
	/// </summary>
	public abstract class Info : Report {
		public string Id { get; set; }

		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			if (Id != null) {
				jsonObject["id"] = JsonSerializer.SerializeString(Id);
			}
		}

		protected override void DeserializeProperties(string key, string valueJson) {
			base.DeserializeProperties(key, valueJson);
			if (key == "id") {
				Id = JsonSerializer.DeserializeString(valueJson);
			}
		}
	}
}
