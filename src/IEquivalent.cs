namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// An object that can tell whether another one means the same thing, even when it is a
	/// different instance.
	/// </summary>
	public interface IEquivalent<T> {
		bool IsEquivalent(T instance);
	}
}
