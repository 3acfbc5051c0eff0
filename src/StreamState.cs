namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// The states a stream goes through with its connection.
	/// </summary>
	public enum StreamState {
		New,
		Initializing,
		Connecting,
		Connected,
		Failing,
		Failed,
		Closing,
		Closed
	}
}
