namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// The states a connection goes through.
	/// </summary>
	public enum ConnectionState {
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
