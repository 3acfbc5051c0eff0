namespace VALMEBEX.LiveSwitch.Rtcp {
	/// <summary>
	/// One RTCP packet (RFC 3550 section 6) held as its bytes on the wire.
	/// </summary>
	public class Packet {
		public Packet(DataBuffer buffer) {
			Buffer = buffer;
		}

		/// <summary>
		/// The whole packet, header included.
		/// </summary>
		public DataBuffer Buffer { get; private set; }
	}
}
