namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// IP address strings: their kind and their bytes.
	/// </summary>
	public static class LocalNetwork {
		/// <summary>
		/// IPv4 only in dotted-quad form ("127.1" is Invalid); IPv6 in any form IPAddress parses.
		/// </summary>
		public static AddressType GetAddressType(string ipAddress) {
			var address = Parse(ipAddress);
			if (address == null) {
				return AddressType.Invalid;
			}
			return address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork ? AddressType.IPv4 : AddressType.IPv6;
		}

		/// <summary>
		/// 4 bytes for IPv4, 16 for IPv6, in network order; null if not an IP address.
		/// </summary>
		public static byte[] GetAddressBytes(string ipAddress) {
			var address = Parse(ipAddress);
			return address == null ? null : address.GetAddressBytes();
		}

		internal static System.Net.IPAddress Parse(string ipAddress) {
			System.Net.IPAddress address;
			if (ipAddress == null || !System.Net.IPAddress.TryParse(ipAddress, out address)) {
				return null;
			}
			if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && ipAddress.Split('.').Length != 4) {
				return null;
			}
			if (address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork && address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6) {
				return null;
			}
			return address;
		}
	}
}
