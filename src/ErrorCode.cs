namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// What went wrong, as carried by an Error.
	/// </summary>
	public enum ErrorCode {
		Unknown = 0,
		StreamDirectionMismatch = 1,
		StreamEncryptionMismatch = 2
	}
}
