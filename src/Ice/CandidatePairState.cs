namespace VALMEBEX.LiveSwitch.Ice
{
	/// <summary>
	/// The state of a candidate pair's connectivity checks (RFC 8445, 6.1.2.6), plus Closed for a
	/// pair that was stopped.
	/// </summary>
	public enum CandidatePairState
	{
		New,
		Waiting,
		InProgress,
		Succeeded,
		Failed,
		Closed
	}
}
