/*
 * Holds one SDES crypto line as tag, suite, key parameters and optional session parameters;
 * FromAttributeValue splits the text into these fields and GetAttributeValue joins them back with
 * single spaces.
 */
namespace VALMEBEX.LiveSwitch.Sdp {
	/// <summary>
	/// "a=crypto:&lt;tag&gt; &lt;suite&gt; &lt;key parameters&gt; [&lt;session parameters&gt;]"
	/// (RFC 4568, SDES keys for SRTP).
	/// </summary>
	public class CryptoAttribute : Attribute {
		public CryptoAttribute(int tag, string cryptoSuite, string keyParameters, string sessionParameters) {
			Tag = tag;
			CryptoSuite = cryptoSuite;
			KeyParameters = keyParameters;
			SessionParameters = sessionParameters;
			AttributeType = AttributeType.CryptoAttribute;
			MultiplexingCategory = AttributeCategory.Transport;
		}

		public int Tag { get; private set; }

		public string CryptoSuite { get; private set; }

		public string KeyParameters { get; private set; }

		/// <summary>
		/// Null when none are written.
		/// </summary>
		public string SessionParameters { get; private set; }

		protected override string GetAttributeValue() {
			// The session parameters and their leading space are written only when present, so "1
			// AES_CM_128_HMAC_SHA1_80 inline:k" writes back as read.
			return string.Format("{0} {1} {2}{3}", Tag, CryptoSuite, KeyParameters, SessionParameters == null ? "" : " " + SessionParameters);
		}

		internal static Attribute FromAttributeValue(string value) {
			// At most four parts: everything after the third space stays together as the session
			// parameters, spaces included. A tag that is not a number, or fewer than three parts,
			// throws.
			var parts = value.Split(new[] { ' ' }, 4);
			return new CryptoAttribute(int.Parse(parts[0]), parts[1], parts[2], parts.Length > 3 ? parts[3] : null);
		}
	}
}
