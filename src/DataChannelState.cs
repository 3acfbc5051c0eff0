namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// The states a data channel goes through.
	/// </summary>
	public enum DataChannelState {
		New,
		Connecting,
		Connected,
		Closing,
		Closed,
		Failed
	}
}
