/*
 * Parses and writes one ICE candidate line. The six leading fields and the type become typed
 * properties, while everything after the type is kept as one string, so it writes back unchanged.
 */
namespace VALMEBEX.LiveSwitch.Sdp.Ice {
	/// <summary>
	/// "a=candidate:&lt;foundation&gt; &lt;component&gt; &lt;protocol&gt; &lt;priority&gt;
	/// &lt;address&gt; &lt;port&gt; typ &lt;type&gt; [...]" (RFC 8839). What follows the type
	/// (related address, extensions) is kept as text.
	/// </summary>
	public class CandidateAttribute : Attribute {
		public CandidateAttribute(string foundation, int componentId, string protocol, long priority, string connectionAddress, int port, string candidateType) {
			Foundation = foundation;
			ComponentId = componentId;
			Protocol = protocol;
			Priority = priority;
			ConnectionAddress = connectionAddress;
			Port = port;
			CandidateType = candidateType;
			AttributeType = AttributeType.IceCandidateAttribute;
			MultiplexingCategory = AttributeCategory.Transport;
		}

		public string Foundation { get; private set; }

		public int ComponentId { get; private set; }

		public string Protocol { get; private set; }

		public long Priority { get; private set; }

		public string ConnectionAddress { get; private set; }

		public int Port { get; private set; }

		/// <summary>
		/// "host", "srflx", "prflx" or "relay".
		/// </summary>
		public string CandidateType { get; private set; }

		public string Extensions { get; private set; }

		protected override string GetAttributeValue() {
			// The literal "typ" is written back before the type, and the kept extensions follow
			// after one space only when there are any.
			return string.Format("{0} {1} {2} {3} {4} {5} typ {6}{7}", Foundation, ComponentId, Protocol, Priority, ConnectionAddress, Port, CandidateType, Extensions == null ? "" : " " + Extensions);
		}

		internal static Attribute FromAttributeValue(string value) {
			// At most nine parts: parts 0 to 5 are the fixed fields, part 6 is the "typ" keyword
			// (not checked), part 7 is the type, and part 8 is the rest, spaces included. A line
			// ending in "typ host" yields eight parts and null Extensions; fewer than eight parts,
			// or a component, priority or port that is not a number, throws.
			var parts = value.Split(new[] { ' ' }, 9);
			return new CandidateAttribute(parts[0], int.Parse(parts[1]), parts[2], long.Parse(parts[3]), parts[4], int.Parse(parts[5]), parts[7]) {
				Extensions = parts.Length > 8 ? parts[8] : null
			};
		}
	}
}
