/*
 * Thin wrappers that pass absolute value, the smaller of two integers and powers to System.Math.
 */
namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Arithmetic helpers.
	/// </summary>
	public static class MathAssistant {
		public static double Abs(double value) {
			return System.Math.Abs(value);
		}

		public static int Min(int a, int b) {
			return System.Math.Min(a, b);
		}

		public static double Pow(double x, double y) {
			return System.Math.Pow(x, y);
		}
	}
}
