/*
 * Reads and writes the c= line; the network type is not kept, and writing always puts IN in its
 * place.
 */
namespace VALMEBEX.LiveSwitch.Sdp {
	/// <summary>
	/// The c= line: "c=IN &lt;address type&gt; &lt;connection address&gt;".
	/// </summary>
	public class ConnectionData {
		private ConnectionData() {
		}

		public string AddressType { get; set; }

		public string ConnectionAddress { get; set; }

		public override string ToString() {
			return string.Format("c=IN {0} {1}", AddressType, ConnectionAddress);
		}

		internal static ConnectionData Parse(string value) {
			var parts = value.Split(' ');
			// Parts are split at single spaces; part 0, the network type, is dropped, and fewer
			// than three parts throw.
			return new ConnectionData { AddressType = parts[1], ConnectionAddress = parts[2] };
		}
	}
}
