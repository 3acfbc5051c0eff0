/*
 * Holds the hash function name and the fingerprint text of a fingerprint line, and writes them
 * back joined by one space.
 */
namespace VALMEBEX.LiveSwitch.Sdp.Ice {
	/// <summary>
	/// "a=fingerprint:&lt;hash function&gt; &lt;fingerprint&gt;" (RFC 8122), the hash of the
	/// certificate DTLS will present.
	/// </summary>
	public class FingerprintAttribute : Attribute {
		public FingerprintAttribute(string hashFunction, string fingerprint) {
			HashFunction = hashFunction;
			Fingerprint = fingerprint;
			AttributeType = AttributeType.IceFingerprintAttribute;
			MultiplexingCategory = AttributeCategory.Transport;
		}

		public string HashFunction { get; private set; }

		public string Fingerprint { get; private set; }

		protected override string GetAttributeValue() {
			return HashFunction + " " + Fingerprint;
		}

		internal static Attribute FromAttributeValue(string value) {
			// Splits at the first space only, so the fingerprint keeps any later text. With no
			// space, IndexOf gives -1 and Substring throws.
			var space = value.IndexOf(' ');
			return new FingerprintAttribute(value.Substring(0, space), value.Substring(space + 1));
		}
	}
}
