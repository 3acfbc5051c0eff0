/*
 * Reports byte counts sent and received, built from two transport stat samples so that each count
 * is present only when it changed. It converts to and from JSON with absent counts left out.
 */
namespace VALMEBEX.LiveSwitch {
	public class TransportReport : Report{
		
		public long? BytesSent { get; set; }
		public long? BytesReceived { get; set; }

		public string ToJson() {
			return TransportReport.ToJson(this);
		}

		public TransportReport() {}

		internal TransportReport(TransportStats stats, TransportStats lastStats) {
			// With no previous sample the old values are taken as zero, so 1200 bytes received
			// gives 1200 while 0 gives null. With a last sample of 1200 and a new 1500, the report
			// carries 1500, the new total rather than the 300 difference.
			var hasLastStats = true;
			if (lastStats == null) {
				hasLastStats = false;
			}
			BytesReceived = Report.ProcessLong(stats.BytesReceived, hasLastStats ? lastStats.BytesReceived : 0);
			BytesSent = Report.ProcessLong(stats.BytesSent, hasLastStats ? lastStats.BytesSent : 0);
		}

		public static string ToJson(TransportReport transportReport) {
			return JsonSerializer.SerializeObject(
				transportReport,
				(TransportReport info, System.Collections.Generic.Dictionary<string, string> dict) => info.SerializeProperties(dict)
			);
		}

		public static TransportReport FromJson(string transportReportJson) {
			return JsonSerializer.DeserializeObject(
				transportReportJson,
				() => new TransportReport(),
				(TransportReport info, string key, string value) => info.DeserializeProperties(key, value)
			);
		}

		protected override void SerializeProperties(System.Collections.Generic.Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			if (BytesReceived != null) {
				jsonObject["bytesReceived"] = JsonSerializer.SerializeLong(BytesReceived);
			}
			if (BytesSent != null) {
				jsonObject["bytesSent"] = JsonSerializer.SerializeLong(BytesSent);
			}
		}

		protected override void DeserializeProperties(string key, string valueJson) {
			base.DeserializeProperties(key, valueJson);
			switch (key) {
				case "bytesSent":
					BytesSent = JsonSerializer.DeserializeLong(valueJson);
					break;
				case "bytesReceived":
					BytesReceived = JsonSerializer.DeserializeLong(valueJson);
					break;
			}
		}
	}
}
