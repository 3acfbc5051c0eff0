/*
 * Exposes token type names register, join and event as static string properties.
 */
namespace VALMEBEX.LiveSwitch {
	public class TokenType {

		public static string Register { get { return "register"; } }
		public static string Join { get { return "join"; } }
		public static string Event { get { return "event"; } }
	}
}
