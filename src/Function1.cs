namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A function with one argument.
	/// </summary>
	public delegate TResult Function1<T, TResult>(T p);
}
