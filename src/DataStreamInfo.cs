using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// The data stream of a connection, with its message counters as a delta report.
	/// </summary>
	public class DataStreamInfo : StreamInfo {
		public DataStreamReport Report { get; set; }

		public string ToJson() {
			return ToJson(this);
		}

		public static string ToJson(DataStreamInfo dataStreamInfo) {
			return JsonSerializer.SerializeObject(dataStreamInfo, (info, dict) => info.SerializeProperties(dict));
		}

		public static DataStreamInfo FromJson(string dataStreamInfoJson) {
			return JsonSerializer.DeserializeObject(dataStreamInfoJson, () => new DataStreamInfo(), (info, key, value) => info.DeserializeProperties(key, value));
		}

		/// <summary>
		/// A null lastStats marks the first snapshot, and the report counts from zero.
		/// </summary>
		internal void PopulateInfos(DataStreamStats stats, DataStreamStats lastStats, string eventType) {
			Id = stats.Id;
			if (stats.Transport != null) {
				TransportId = stats.Transport.Id;
			}
			Report = new DataStreamReport(stats, lastStats, eventType);
		}

		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			if (Report != null) {
				jsonObject["report"] = Report.ToJson();
			}
		}

		protected override void DeserializeProperties(string key, string valueJson) {
			base.DeserializeProperties(key, valueJson);
			if (key == "report") {
				Report = DataStreamReport.FromJson(valueJson);
			}
		}
	}
}
