namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Base for objects that a caller may extend at run time.
	/// </summary>
	public abstract class Dynamic {
	}
}
