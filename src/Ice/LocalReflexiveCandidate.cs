namespace VALMEBEX.LiveSwitch.Ice
{
	/// <summary>
	/// A server-reflexive local candidate, checked from the host candidate it was learnt through.
	/// </summary>
	internal class LocalReflexiveCandidate : Candidate
	{
		public Candidate LocalHostBaseCandidate { get; set; }
	}
}
