namespace VALMEBEX.LiveSwitch.Sdp {
	/// <summary>
	/// The multiplexing categories of RFC 8859.
	/// </summary>
	public enum AttributeCategory {
		Normal,
		Caution,
		Identical,
		Sum,
		Transport,
		Inherit,
		IdenticalPerPt,
		Special,
		Tbd
	}
}
