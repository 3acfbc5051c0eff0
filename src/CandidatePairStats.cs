using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Snapshot of one ICE candidate pair: bytes, connectivity and consent checks, round trip
	/// times in milliseconds.
	/// </summary>
	public class CandidatePairStats : BaseStats {
		public long BytesSent { get; internal set; }

		public long BytesReceived { get; internal set; }

		public long RequestsSent { get; internal set; }

		public long RequestsReceived { get; internal set; }

		public long ResponsesSent { get; internal set; }

		public long ResponsesReceived { get; internal set; }

		public long ConsentRequestsSent { get; internal set; }

		public long ConsentRequestsReceived { get; internal set; }

		public long ConsentResponsesSent { get; internal set; }

		public long ConsentResponsesReceived { get; internal set; }

		public int TotalRoundTripTime { get; internal set; }

		public int CurrentRoundTripTime { get; internal set; }

		public string ToJson() {
			return ToJson(this);
		}

		public static string ToJson(CandidatePairStats candidatePair) {
			return JsonSerializer.SerializeObject(candidatePair, (obj, jsonObject) => obj.SerializeProperties(jsonObject));
		}

		public static CandidatePairStats FromJson(string candidatePairJson) {
			return JsonSerializer.DeserializeObject(candidatePairJson, () => new CandidatePairStats(), (obj, key, valueJson) => obj.DeserializeProperties(key, valueJson));
		}

		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			jsonObject["bytesSent"] = JsonSerializer.SerializeLong(BytesSent);
			jsonObject["bytesReceived"] = JsonSerializer.SerializeLong(BytesReceived);
			jsonObject["requestsSent"] = JsonSerializer.SerializeLong(RequestsSent);
			jsonObject["requestsReceived"] = JsonSerializer.SerializeLong(RequestsReceived);
			jsonObject["responsesSent"] = JsonSerializer.SerializeLong(ResponsesSent);
			jsonObject["responsesReceived"] = JsonSerializer.SerializeLong(ResponsesReceived);
			jsonObject["consentRequestsSent"] = JsonSerializer.SerializeLong(ConsentRequestsSent);
			jsonObject["consentRequestsReceived"] = JsonSerializer.SerializeLong(ConsentRequestsReceived);
			jsonObject["consentResponsesSent"] = JsonSerializer.SerializeLong(ConsentResponsesSent);
			jsonObject["consentResponsesReceived"] = JsonSerializer.SerializeLong(ConsentResponsesReceived);
			jsonObject["totalRoundTripTime"] = JsonSerializer.SerializeInteger(TotalRoundTripTime);
			jsonObject["currentRoundTripTime"] = JsonSerializer.SerializeInteger(CurrentRoundTripTime);
		}

		protected override void DeserializeProperties(string key, string valueJson) {
			base.DeserializeProperties(key, valueJson);
			switch (key) {
				case "bytesSent":
					BytesSent = JsonSerializer.DeserializeLong(valueJson).Value;
					break;
				case "bytesReceived":
					BytesReceived = JsonSerializer.DeserializeLong(valueJson).Value;
					break;
				case "requestsSent":
					RequestsSent = JsonSerializer.DeserializeLong(valueJson).Value;
					break;
				case "requestsReceived":
					RequestsReceived = JsonSerializer.DeserializeLong(valueJson).Value;
					break;
				case "responsesSent":
					ResponsesSent = JsonSerializer.DeserializeLong(valueJson).Value;
					break;
				case "responsesReceived":
					ResponsesReceived = JsonSerializer.DeserializeLong(valueJson).Value;
					break;
				case "consentRequestsSent":
					ConsentRequestsSent = JsonSerializer.DeserializeLong(valueJson).Value;
					break;
				case "consentRequestsReceived":
					ConsentRequestsReceived = JsonSerializer.DeserializeLong(valueJson).Value;
					break;
				case "consentResponsesSent":
					ConsentResponsesSent = JsonSerializer.DeserializeLong(valueJson).Value;
					break;
				case "consentResponsesReceived":
					ConsentResponsesReceived = JsonSerializer.DeserializeLong(valueJson).Value;
					break;
				case "totalRoundTripTime":
					TotalRoundTripTime = JsonSerializer.DeserializeInteger(valueJson).Value;
					break;
				case "currentRoundTripTime":
					CurrentRoundTripTime = JsonSerializer.DeserializeInteger(valueJson).Value;
					break;
			}
		}
	}
}
