namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// The kind of an IP address string.
	/// </summary>
	public enum AddressType {
		/// <summary>
		/// Neither an IPv4 nor an IPv6 address, for example a host name.
		/// </summary>
		Invalid,
		IPv4,
		IPv6
	}
}
