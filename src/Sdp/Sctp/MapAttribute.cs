/*
 * Holds the port, protocol and stream count of an sctpmap line, split at spaces and written back
 * with single spaces.
 */
namespace VALMEBEX.LiveSwitch.Sdp.Sctp {
	/// <summary>
	/// "a=sctpmap:&lt;port&gt; &lt;protocol&gt; &lt;streams&gt;", the legacy description of the
	/// SCTP association (draft-ietf-mmusic-sctp-sdp-05).
	/// </summary>
	public class MapAttribute : Attribute {
		public MapAttribute(int port, string protocol, int streams) {
			Port = port;
			Protocol = protocol;
			Streams = streams;
			AttributeType = AttributeType.SctpMapAttribute;
			MultiplexingCategory = AttributeCategory.Transport;
		}

		public int Port { get; private set; }

		public string Protocol { get; private set; }

		public int Streams { get; private set; }

		protected override string GetAttributeValue() {
			return string.Format("{0} {1} {2}", Port, Protocol, Streams);
		}

		internal static Attribute FromAttributeValue(string value) {
			var parts = value.Split(' ');
			// For "5000 webrtc-datachannel 1024" this gives port 5000, protocol
			// "webrtc-datachannel" and 1024 streams. Fewer than three parts, or a port or count
			// that is not a number, throws.
			return new MapAttribute(int.Parse(parts[0]), parts[1], int.Parse(parts[2]));
		}
	}
}
