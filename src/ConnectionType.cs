namespace VALMEBEX.LiveSwitch
{
	/// <summary>
	/// The connection type.
	/// </summary>
	public class ConnectionType
	{
		/// <summary>
		/// An MCU (multipoint conference unit) connection type.
		/// </summary>
		public static string Mcu
		{
			// These lowercase values are the exact strings compared against and serialized in
			// ConnectionInfo.Type.
			get { return "mcu"; }
		}

		/// <summary>
		/// An SFU (selective forwarding unit) connection type.
		/// </summary>
		public static string Sfu
		{
			get { return "sfu"; }
		}

		/// <summary>
		/// A peer connection type.
		/// </summary>
		public static string Peer
		{
			get { return "peer"; }
		}
	}
}
