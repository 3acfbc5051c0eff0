/*
 * Exposes message type names as static read-only string properties, grouped by blank lines: basic
 * signalling names, notify names, event, message, record and kick, then update and invite names, a
 * layout name and media-control names. Because these are properties rather than const fields, they
 * cannot serve as switch case labels. Callers compare them with == or Equals, which in C# compares
 * string contents case-sensitively.
 */
namespace VALMEBEX.LiveSwitch {
	public class MessageType {

		public static string Register { get { return "register"; } }
		public static string Unregister { get { return "unregister"; } }
		public static string Join { get { return "join"; } }
		public static string Leave { get { return "leave"; } }
		public static string Offer { get { return "offer"; } }
		public static string Answer { get { return "answer"; } }
		public static string Reject { get { return "reject"; } }
		public static string Candidate { get { return "candidate"; } }
		public static string Close { get { return "close"; } }
		public static string IceServers { get { return "iceServers"; } }
		public static string Fail { get { return "fail"; } }
		public static string Error { get { return "error"; } }

		/// <summary>
		/// Multi-word names use lower camel case, so NotifyUpstreamOpen yields notifyUpstreamOpen,
		/// and a case-sensitive comparison must match that exact casing.
		/// </summary>
		public static string NotifyJoin { get { return "notifyJoin"; } }
		public static string NotifyLeave { get { return "notifyLeave"; } }
		public static string NotifyUpstreamOpen { get { return "notifyUpstreamOpen"; } }
		public static string NotifyUpstreamUpdate { get { return "notifyUpstreamUpdate"; } }
		public static string NotifyUpstreamClose { get { return "notifyUpstreamClose"; } }

		public static string Event { get { return "event"; } }
		public static string Message { get { return "message"; } }
		public static string Record { get { return "record"; } }
		public static string Kick { get { return "kick"; } }

		public static string Update { get { return "update"; } }
		public static string Invite { get { return "invite"; } }
		public static string CancelInvite { get { return "cancelInvite"; } }
		public static string InviteFeedback { get { return "inviteFeedback"; } }


		public static string McuVideoLayout { get { return "mcuVideoLayout"; } }

		public static string KeyFrameRequest { get { return "keyFrameRequest"; } }
		public static string BitrateRequest { get { return "bitrateRequest"; } }
		public static string BitrateNotification { get { return "bitrateNotification"; } }
		public static string DtmfTones { get { return "dtmfTones"; } }
	}
}
