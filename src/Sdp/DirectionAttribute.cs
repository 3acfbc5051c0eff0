/*
 * Models the four direction lines, which carry no value: the direction itself is the attribute
 * name, so Parse maps each name to a direction and writing turns the direction back into the name.
 */
namespace VALMEBEX.LiveSwitch.Sdp {
	/// <summary>
	/// The direction attributes "a=sendrecv", "a=sendonly", "a=recvonly" and "a=inactive".
	/// </summary>
	public class DirectionAttribute : Attribute {
		internal DirectionAttribute(StreamDirection streamDirection) {
			StreamDirection = streamDirection;
			AttributeType = AttributeType.DirectionAttribute;
			MultiplexingCategory = AttributeCategory.Normal;
		}

		public StreamDirection StreamDirection { get; private set; }

		public static DirectionAttribute GenerateDirectionAttribute(StreamDirection streamDirection) {
			return new DirectionAttribute(streamDirection);
		}

		protected override string GetAttributeName() {
			return StreamDirectionHelper.DirectionToString(StreamDirection);
		}

		protected override string GetAttributeValue() {
			// Null makes ToString write no colon, giving "a=sendonly".
			return null;
		}
	}
}
