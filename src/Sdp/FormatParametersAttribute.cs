using System.Collections.Generic;
using System.Linq;

namespace VALMEBEX.LiveSwitch.Sdp {
	/// <summary>
	/// "a=fmtp:&lt;format&gt; &lt;parameters&gt;", the parameters split at ';' into name=value
	/// pairs in their written order. A part with no '=' (such as "0-15") is kept as a name with a
	/// null value.
	/// </summary>
	public class FormatParametersAttribute : Attribute {
		private readonly List<KeyValuePair<string, string>> _Parameters = new List<KeyValuePair<string, string>>();

		public FormatParametersAttribute(string format) {
			Format = format;
			AttributeType = AttributeType.FormatParametersAttribute;
			MultiplexingCategory = AttributeCategory.IdenticalPerPt;
		}

		public string Format { get; private set; }

		/// <summary>
		/// Replaces the value of a parameter in place (names compare without the spaces some peers
		/// write after ';'), or appends the parameter.
		/// </summary>
		public void SetParameterValue(string name, string value) {
			var index = _Parameters.FindIndex(p => p.Key.Trim() == name);
			if (index < 0) {
				_Parameters.Add(new KeyValuePair<string, string>(name, value));
			} else {
				_Parameters[index] = new KeyValuePair<string, string>(_Parameters[index].Key, value);
			}
		}

		protected override string GetAttributeValue() {
			var parameters = string.Join(";", _Parameters.Select(p => p.Value == null ? p.Key : p.Key + "=" + p.Value));
			return parameters.Length == 0 ? Format : Format + " " + parameters;
		}

		internal static Attribute FromAttributeValue(string value) {
			var space = value.IndexOf(' ');
			var attribute = new FormatParametersAttribute(space < 0 ? value : value.Substring(0, space));
			if (space >= 0) {
				foreach (var part in value.Substring(space + 1).Split(';')) {
					var equals = part.IndexOf('=');
					attribute._Parameters.Add(new KeyValuePair<string, string>(equals < 0 ? part : part.Substring(0, equals), equals < 0 ? null : part.Substring(equals + 1)));
				}
			}
			return attribute;
		}
	}
}
