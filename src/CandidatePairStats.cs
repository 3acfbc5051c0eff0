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
	}
}
