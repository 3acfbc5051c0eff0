/*
 * Holds the SCTP port of a data-channel media section, read from and written as its decimal text.
 */
namespace VALMEBEX.LiveSwitch.Sdp.Sctp {
	/// <summary>
	/// "a=sctp-port:&lt;port&gt;" (RFC 8841).
	/// </summary>
	public class PortAttribute : Attribute {
		public PortAttribute(int port) {
			Port = port;
			AttributeType = AttributeType.SctpPortAttribute;
			MultiplexingCategory = AttributeCategory.Transport;
		}

		public int Port { get; private set; }

		protected override string GetAttributeValue() {
			return Port.ToString();
		}

		internal static Attribute FromAttributeValue(string value) {
			// int.Parse throws on text that is not a whole number in the range of int.
			return new PortAttribute(int.Parse(value));
		}
	}
}
