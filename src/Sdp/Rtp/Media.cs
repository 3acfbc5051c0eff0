namespace VALMEBEX.LiveSwitch.Sdp.Rtp {
	/// <summary>
	/// RTP transport protocol tokens of the m= line.
	/// </summary>
	public static class Media {
		public static string RtpAvpfTransportProtocol { get { return "RTP/AVPF"; } }
	}
}
