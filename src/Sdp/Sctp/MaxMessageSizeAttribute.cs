/*
 * Carries the largest SCTP message size of a media section: FromAttributeValue builds it from the
 * attribute's text, and GetAttributeValue writes it back as decimal text.
 */
namespace VALMEBEX.LiveSwitch.Sdp.Sctp {
	/// <summary>
	/// "a=max-message-size:&lt;bytes&gt;" (RFC 8841); 0 means no limit.
	/// </summary>
	public class MaxMessageSizeAttribute : Attribute {
		public MaxMessageSizeAttribute(long maxMessageSize) {
			MaxMessageSize = maxMessageSize;
			AttributeType = AttributeType.SctpMaxMessageSizeAttribute;
			MultiplexingCategory = AttributeCategory.Transport;
		}

		public long MaxMessageSize { get; private set; }

		protected override string GetAttributeValue() {
			return MaxMessageSize.ToString();
		}

		internal static Attribute FromAttributeValue(string value) {
			// long.Parse throws on text that is not a whole number in the range of long, such as
			// an empty value.
			return new MaxMessageSizeAttribute(long.Parse(value));
		}
	}
}
