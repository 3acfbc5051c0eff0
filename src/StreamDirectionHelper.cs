/*
 * Maps stream directions between the enum and their SDP words, and changes a direction word one
 * flag at a time. The disable checks read the send and receive flags, and each setter keeps the
 * other flag and rebuilds the word through Compose.
 */
namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Reads and changes the direction strings "sendrecv", "sendonly", "recvonly" and "inactive".
	/// A null or unknown string counts as "sendrecv".
	/// </summary>
	public static class StreamDirectionHelper {

		public static StreamDirection DirectionFromString(string direction) {
			switch (direction) {
				case "sendrecv":
					return StreamDirection.SendReceive;
				case "sendonly":
					return StreamDirection.SendOnly;
				case "recvonly":
					return StreamDirection.ReceiveOnly;
				case "inactive":
					return StreamDirection.Inactive;
				default:
					// Any other string, null included, maps to Unset here, not to SendReceive.
					return StreamDirection.Unset;
			}
		}

		public static string DirectionToString(StreamDirection direction) {
			switch (direction) {
				case StreamDirection.SendReceive:
					return "sendrecv";
				case StreamDirection.SendOnly:
					return "sendonly";
				case StreamDirection.ReceiveOnly:
					return "recvonly";
				case StreamDirection.Inactive:
					return "inactive";
				default:
					// Unset, or any value outside the four, gives null.
					return null;
			}
		}

		public static bool IsSendDisabled(string direction) {
			// Only these two words turn sending off, so a null or unknown word counts as sending.
			return direction == "recvonly" || direction == "inactive";
		}

		public static bool IsReceiveDisabled(string direction) {
			return direction == "sendonly" || direction == "inactive";
		}

		/// <summary>
		/// Example: ("sendrecv", true) gives "recvonly"; ("recvonly", false) gives "sendrecv".
		/// </summary>
		public static string SetSendDisabled(string direction, bool disabled) {
			// For example, ("sendonly", true) keeps receiving off, because IsReceiveDisabled is
			// true, and gives "inactive".
			return Compose(!disabled, !IsReceiveDisabled(direction));
		}

		public static string SetReceiveDisabled(string direction, bool disabled) {
			// For example, ("inactive", false) keeps sending off and gives "recvonly".
			return Compose(!IsSendDisabled(direction), !disabled);
		}

		private static string Compose(bool send, bool receive) {
			if (send) {
				return receive ? "sendrecv" : "sendonly";
			}
			return receive ? "recvonly" : "inactive";
		}
	}
}
