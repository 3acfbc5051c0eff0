namespace VALMEBEX.LiveSwitch.Sdp {
	/// <summary>
	/// The kind of an SDP attribute.
	/// </summary>
	public enum AttributeType {
		GenericAttribute,
		MutedAttribute,
		DirectionAttribute,
		RtpMapAttribute,
		FormatParametersAttribute,
		PacketTimeAttribute,
		RtcpAttribute,
		IceCandidateAttribute,
		IceFingerprintAttribute,
		CryptoAttribute,
		SctpMapAttribute,
		SctpPortAttribute,
		SctpMaxMessageSizeAttribute
	}
}
