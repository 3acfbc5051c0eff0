namespace VALMEBEX.LiveSwitch.Sdp.Sctp {
	/// <summary>
	/// SCTP-over-DTLS transport protocol tokens and the data-channel usage token of the m= line.
	/// </summary>
	public static class Media {
		/// <summary>
		/// The legacy protocol, whose format field is the SCTP port.
		/// </summary>
		public static string DtlsSctpTransportProtocol { get { return "DTLS/SCTP"; } }

		public static string UdpDtlsSctpTransportProtocol { get { return "UDP/DTLS/SCTP"; } }

		public static string TcpDtlsSctpTransportProtocol { get { return "TCP/DTLS/SCTP"; } }

		public static string WebRtcDatachannelAssociationUsage { get { return "webrtc-datachannel"; } }
	}
}
