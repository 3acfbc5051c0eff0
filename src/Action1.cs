namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A callback with one argument.
	/// </summary>
	public delegate void Action1<T>(T p);
}
