namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// How much a log provider writes: a provider writes its own level and those above it.
	/// </summary>
	public enum LogLevel {
		Verbose,
		Debug,
		Info,
		Warn,
		Error,
		Fatal,
		None
	}
}
