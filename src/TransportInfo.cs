/*
 * Describes one transport for reporting. It is built from a current and a previous TransportStats
 * snapshot, keeping the current id and a TransportReport of the two. It moves to and from JSON
 * through the base Info properties plus a nested "report" object.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// One transport of a connection, with its byte counters as a delta report.
	/// </summary>
	public class TransportInfo : Info {
		public TransportReport Report { get; set; }

		/// <summary>
		/// FromJson uses this constructor and then fills the object key by key.
		/// </summary>
		public TransportInfo() {
		}

		public TransportInfo(TransportStats stats, TransportStats lastStats) {
			// stats must not be null, since its Id is read here. lastStats goes to TransportReport
			// as it is.
			Id = stats.Id;
			Report = new TransportReport(stats, lastStats);
		}

		public static string ToJson(TransportInfo transportInfo) {
			return JsonSerializer.SerializeObject(transportInfo, (info, dict) => info.SerializeProperties(dict));
		}

		public static TransportInfo FromJson(string transportInfoJson) {
			return JsonSerializer.DeserializeObject(transportInfoJson, () => new TransportInfo(), (info, key, value) => info.DeserializeProperties(key, value));
		}

		public static string ToJsonArray(TransportInfo[] transportInfos) {
			return JsonSerializer.SerializeObjectArray(transportInfos, ToJson);
		}

		public static TransportInfo[] FromJsonArray(string transportInfosJson) {
			var transportInfos = JsonSerializer.DeserializeObjectArray(transportInfosJson, FromJson);
			// A null list from the deserializer stays null; otherwise the list is copied into an
			// array.
			return transportInfos == null ? null : transportInfos.ToArray();
		}

		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			// With no report, the "report" key is left out, and reading that JSON back leaves
			// Report null.
			if (Report != null) {
				jsonObject["report"] = Report.ToJson();
			}
		}

		protected override void DeserializeProperties(string key, string valueJson) {
			base.DeserializeProperties(key, valueJson);
			if (key == "report") {
				Report = TransportReport.FromJson(valueJson);
			}
		}
	}
}
