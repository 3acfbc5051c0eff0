/*
 * Represents an SDP attribute holding a muted flag, written as the text true or false.
 */
namespace VALMEBEX.LiveSwitch.Sdp {
	public class MutedAttribute : Attribute {
		private readonly bool _Value;

		private const string _MutedValue = "true";
		private const string _UnMutedValue = "false";

		public MutedAttribute(bool value) {
			this._Value = value;
			this.AttributeType = AttributeType.MutedAttribute;
			this.MultiplexingCategory = AttributeCategory.Normal;
		}

		protected override string GetAttributeValue() {
			return this.ValueToString();
		}

		internal static Attribute FromAttributeValue(string value) {
			// Parsing is exact and case-sensitive: only the string true means muted, so True or
			// any other text yields an unmuted attribute.
			return new MutedAttribute(value == _MutedValue);
		}

		private string ValueToString() {
			if (_Value) {
				return _MutedValue;
			}
			return _UnMutedValue;
		}
	}
}
