namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// The kind of media a stream carries.
	/// </summary>
	public enum StreamType {
		Audio,
		Video,
		Application
	}
}
