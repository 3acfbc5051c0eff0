namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Helpers for the IP address part of a transport address.
	/// </summary>
	public static class TransportAddress {
		/// <summary>
		/// Trims white space and IPv6 brackets ("[::1]") and gives an IP address in its canonical
		/// form ("2001:DB8:0::1" becomes "2001:db8::1"). Anything else, such as a host name, comes
		/// back trimmed; null stays null.
		/// </summary>
		public static string SanitizeIPAddress(string ipAddress) {
			if (ipAddress == null) {
				return null;
			}
			ipAddress = ipAddress.Trim();
			if (ipAddress.Length > 1 && ipAddress[0] == '[' && ipAddress[ipAddress.Length - 1] == ']') {
				ipAddress = ipAddress.Substring(1, ipAddress.Length - 2);
			}
			var address = LocalNetwork.Parse(ipAddress);
			return address == null ? ipAddress : address.ToString();
		}
	}
}
