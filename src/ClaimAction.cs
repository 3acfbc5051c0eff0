/*
 * Defines the action names join, claim and drop as compile-time string constants.
 */
namespace VALMEBEX.LiveSwitch {
	public class ClaimAction {
		public const string Join = "join";
		public const string Claim = "claim";
		public const string Drop = "drop";
	}
}
