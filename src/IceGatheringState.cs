namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Where a connection is in gathering its local candidates.
	/// </summary>
	public enum IceGatheringState {
		New,
		Gathering,
		Complete
	}
}
