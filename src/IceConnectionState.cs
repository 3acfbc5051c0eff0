namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Where a connection is in its ICE connectivity checks.
	/// </summary>
	public enum IceConnectionState {
		New,
		Checking,
		Connected,
		Completed,
		Failed,
		Disconnected,
		Closed
	}
}
