namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A callback with three arguments.
	/// </summary>
	public delegate void Action3<T1, T2, T3>(T1 p1, T2 p2, T3 p3);
}
