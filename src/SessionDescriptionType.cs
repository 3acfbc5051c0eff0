namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Whether a session description is an offer or an answer.
	/// </summary>
	public enum SessionDescriptionType {
		Offer,
		Answer
	}
}
