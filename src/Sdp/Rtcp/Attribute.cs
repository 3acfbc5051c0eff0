namespace VALMEBEX.LiveSwitch.Sdp.Rtcp {
	/// <summary>
	/// "a=rtcp:&lt;port&gt; [IN &lt;address type&gt; &lt;address&gt;]" (RFC 3605), where RTCP goes
	/// when not to the RTP port + 1.
	/// </summary>
	public class Attribute : Sdp.Attribute {
		public Attribute(int port) {
			Port = port;
			AttributeType = AttributeType.RtcpAttribute;
			MultiplexingCategory = AttributeCategory.Transport;
		}

		public int Port { get; set; }

		public string AddressType { get; set; }

		/// <summary>
		/// Null when the attribute carries the port only.
		/// </summary>
		public string ConnectionAddress { get; set; }

		protected override string GetAttributeValue() {
			return ConnectionAddress == null ? Port.ToString() : string.Format("{0} IN {1} {2}", Port, AddressType, ConnectionAddress);
		}

		internal static Sdp.Attribute FromAttributeValue(string value) {
			var parts = value.Split(' ');
			var attribute = new Attribute(int.Parse(parts[0]));
			if (parts.Length > 3) {
				attribute.AddressType = parts[2];
				attribute.ConnectionAddress = parts[3];
			}
			return attribute;
		}
	}
}
