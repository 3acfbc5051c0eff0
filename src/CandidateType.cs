namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Where an ICE candidate's address comes from (RFC 8445, 5.1.1).
	/// </summary>
	public enum CandidateType {
		Host,
		ServerReflexive,
		PeerReflexive,
		Relayed
	}
}
