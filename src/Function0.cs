namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A function with no arguments.
	/// </summary>
	public delegate TResult Function0<TResult>();
}
