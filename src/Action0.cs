namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A callback with no arguments.
	/// </summary>
	public delegate void Action0();
}
