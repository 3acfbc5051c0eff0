namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Which way media flows on a stream.
	/// </summary>
	public enum StreamDirection {
		Unset,
		SendReceive,
		SendOnly,
		ReceiveOnly,
		Inactive
	}
}
