namespace VALMEBEX.LiveSwitch.Sdp {
	/// <summary>
	/// An attribute not modelled by its own class, kept as name and value text.
	/// </summary>
	public class GenericAttribute : Attribute {
		public GenericAttribute(string name, string value) {
			Name = name;
			_Value = value;
			AttributeType = AttributeType.GenericAttribute;
			MultiplexingCategory = AttributeCategory.Tbd;
		}

		public string Name { get; private set; }

		private readonly string _Value;

		protected override string GetAttributeName() {
			return Name;
		}

		protected override string GetAttributeValue() {
			return _Value;
		}
	}
}
