using System.Linq;

namespace VALMEBEX.LiveSwitch {
    /// <summary>
    /// Builds a stream's SDP media section and reads the remote one. The base writes the DTLS
    /// fingerprint and setup and learns whether DTLS is used; subclasses add their media.
    /// </summary>
    internal abstract class MediaDescriptionManager {

        /// <summary>
        /// Whether the description last processed carries a fingerprint (session or media level).
        /// Learnt from the remote description, or from a local offer until its answer arrives.
        /// </summary>
        public bool UseDtls { get; private set; }

        /// <summary>
        /// A section on the discard port 9, as with ICE (RFC 8839) before a candidate is chosen.
        /// Media type, protocol and formats are left to the subclass.
        /// </summary>
        public virtual Sdp.MediaDescription CreateSdpMediaDescription(MediaDescriptionRequirements requirements, Sdp.Message sdpMessage, bool isOffer, bool renegotiation) {
            var sdpMediaDescription = new Sdp.MediaDescription(new Sdp.Media(null, 9, null, null));
            var dtlsParameters = requirements.DtlsParameters;
            if (dtlsParameters != null) {
                sdpMediaDescription.AddMediaAttribute(new Sdp.Ice.FingerprintAttribute(dtlsParameters.FingerprintAlgorithm, dtlsParameters.Fingerprint));
                sdpMediaDescription.AddMediaAttribute(new Sdp.GenericAttribute("setup", dtlsParameters.Setup));
            }
            return sdpMediaDescription;
        }

        public virtual Error ProcessSdpMediaDescription(MediaDescriptionRequirementsBase mediaRequirements, Sdp.Message sdpMessage, int index, bool isLocalDescription, bool isRenegotiation, bool isOffer) {
            if (!isLocalDescription || isOffer) {
                UseDtls = sdpMessage.MediaDescriptions[index].MediaAttributes.Concat(sdpMessage.SessionAttributes).Any(a => a is Sdp.Ice.FingerprintAttribute);
            }
            return null;
        }
    }
}
