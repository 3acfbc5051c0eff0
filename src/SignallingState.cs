namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Where a connection is in the offer/answer exchange.
	/// </summary>
	public enum SignallingState {
		New,
		HaveLocalOffer,
		HaveRemoteOffer,
		Stable,
		Closed
	}
}
