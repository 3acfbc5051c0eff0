namespace VALMEBEX.LiveSwitch {
    /// <summary>
    /// The local DTLS identity as a media section states it: "a=fingerprint:&lt;algorithm&gt;
    /// &lt;fingerprint&gt;" and "a=setup:&lt;setup&gt;" (RFC 8122, RFC 4145).
    /// </summary>
    public class DtlsParameters {

        /// <summary>
        /// A hash function name, for example "sha-256".
        /// </summary>
        public string FingerprintAlgorithm { get; set; }

        /// <summary>
        /// The certificate hash as colon-separated upper-case hex bytes.
        /// </summary>
        public string Fingerprint { get; set; }

        /// <summary>
        /// "actpass" in an offer; "active" or "passive" in an answer.
        /// </summary>
        public string Setup { get; set; }
    }
}
