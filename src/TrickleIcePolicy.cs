namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Whether candidates are signalled apart from the descriptions (trickled) or only in them.
	/// </summary>
	public enum TrickleIcePolicy {
		NotSupported,
		HalfTrickle,
		FullTrickle
	}
}
