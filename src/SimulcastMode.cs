namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// How a stream tells its simulcast encodings apart.
	/// </summary>
	public enum SimulcastMode {
		Disabled,
		RtpStreamId,
		SynchronizationSource
	}
}
