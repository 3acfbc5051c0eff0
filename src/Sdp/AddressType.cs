/*
 * Maps an IP address string to the SDP address-type token IP4 or IP6, using
 * LocalNetwork.GetAddressType to classify it and throwing for any other result.
 */
namespace VALMEBEX.LiveSwitch.Sdp {
	public static class AddressType {
		public static string IP4 { get { return "IP4"; } }
		public static string IP6 { get { return "IP6"; } }

		public static string GetAddressTypeForAddress(string ipAddress) {
			switch (LocalNetwork.GetAddressType(ipAddress)) {
				case LiveSwitch.AddressType.IPv4:
					return AddressType.IP4;
				case LiveSwitch.AddressType.IPv6:
					return AddressType.IP6;
				default:
					throw new System.Exception("Only IPv4 and IPv6 addresses are supported by SDP.");
			}
		}
	}
}
