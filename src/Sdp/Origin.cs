namespace VALMEBEX.LiveSwitch.Sdp {
	/// <summary>
	/// The o= line: "o=&lt;username&gt; &lt;session id&gt; &lt;session version&gt; IN
	/// &lt;address type&gt; &lt;unicast address&gt;".
	/// </summary>
	public class Origin {
		private Origin() {
		}

		public string Username { get; private set; }

		/// <summary>
		/// Kept as text: peers write numbers of up to 64 bits.
		/// </summary>
		public string SessionId { get; private set; }

		public long SessionVersion { get; private set; }

		public string AddressType { get; set; }

		public string UnicastAddress { get; set; }

		public override string ToString() {
			return string.Format("o={0} {1} {2} IN {3} {4}", Username, SessionId, SessionVersion, AddressType, UnicastAddress);
		}

		internal static Origin Parse(string value) {
			var parts = value.Split(' ');
			return new Origin { Username = parts[0], SessionId = parts[1], SessionVersion = long.Parse(parts[2]), AddressType = parts[4], UnicastAddress = parts[5] };
		}
	}
}
