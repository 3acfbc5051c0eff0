/*
 * Carries the ptime value as a whole number of milliseconds, read with int.Parse and written back
 * with ToString.
 */
namespace VALMEBEX.LiveSwitch.Sdp {
	/// <summary>
	/// "a=ptime:&lt;milliseconds&gt;", the media time one packet carries.
	/// </summary>
	public class PacketTimeAttribute : Attribute {
		public PacketTimeAttribute(int packetTime) {
			PacketTime = packetTime;
			AttributeType = AttributeType.PacketTimeAttribute;
			MultiplexingCategory = AttributeCategory.IdenticalPerPt;
		}

		public int PacketTime { get; private set; }

		protected override string GetAttributeValue() {
			return PacketTime.ToString();
		}

		internal static Attribute FromAttributeValue(string value) {
			// A value that is not a whole number, such as "20.5", throws a FormatException.
			return new PacketTimeAttribute(int.Parse(value));
		}
	}
}
