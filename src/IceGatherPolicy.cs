namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Which local candidates a connection gathers.
	/// </summary>
	public enum IceGatherPolicy {
		All,
		NoHost,
		Relay
	}
}
