namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A callback with two arguments.
	/// </summary>
	public delegate void Action2<T1, T2>(T1 p1, T2 p2);
}
