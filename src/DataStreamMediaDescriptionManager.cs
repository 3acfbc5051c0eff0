/*
 * Builds and reads the SDP media section for an SCTP-over-DTLS data stream.
 * CreateSdpMediaDescription extends the base description in either the sctpmap form or the
 * sctp-port form. ProcessSdpMediaDescription validates a local or remote section and stores the
 * SCTP port, the signalling form and the maximum message size in this object's properties. These
 * stored values carry over between calls: after a remote offer that uses sctpmap switches
 * LegacySignallingFormat on, any description created later uses the same form.
 */
using System;

namespace VALMEBEX.LiveSwitch {
    internal class DataStreamMediaDescriptionManager : MediaDescriptionManager {

        /// <summary>
        /// Turned on only by a remote offer that carries sctpmap without sctp-port; nothing in this
        /// class turns it back off.
        /// </summary>
        public bool LegacySignallingFormat { get; private set; }

        /// <summary>
        /// Keeps its previous value when a processed section has neither port attribute.
        /// </summary>
        public int SctpPort { get; set; }

        /// <summary>
        /// Stays -1 when the section gave no value and its protocol is neither UDP nor TCP
        /// DTLS/SCTP.
        /// </summary>
        public long MaxMessageSize { get; private set; }

        public override Sdp.MediaDescription CreateSdpMediaDescription(MediaDescriptionRequirements requirements, Sdp.Message sdpMessage, bool isOffer, bool renegotiation) {
            var sdpMediaDescription = base.CreateSdpMediaDescription(requirements, sdpMessage, isOffer, renegotiation);

            // The base description has already been built when this throws.
            if (requirements.DtlsParameters == null) {
                throw new Exception("Dtls is mandatory for Data Streams, but local Dtls parameters were not set prior to signalling exchange.");
            }

            // The cast throws InvalidCastException if any other requirements type is passed.
            var dataStreamRequirements = (DataStreamMediaDescriptionRequirements)requirements;
            var sctpPort = dataStreamRequirements.SctpPort;

            var sdpMedia = sdpMediaDescription.Media;

            // The legacy form puts the SCTP port in the format field; the newer form puts the
            // association usage there and carries the port in an sctp-port attribute.
            sdpMedia.TransportProtocol = LegacySignallingFormat ? Sdp.Sctp.Media.DtlsSctpTransportProtocol : Sdp.Sctp.Media.UdpDtlsSctpTransportProtocol;
            sdpMedia.FormatDescription = LegacySignallingFormat ? sctpPort.ToString() : Sdp.Sctp.Media.WebRtcDatachannelAssociationUsage;
            sdpMedia.MediaType = Sdp.MediaType.Application;

            if (LegacySignallingFormat) {
                sdpMediaDescription.AddMediaAttribute(new Sdp.Sctp.MapAttribute(sctpPort, Sdp.Sctp.Media.WebRtcDatachannelAssociationUsage, 256));
            }
            else {
                sdpMediaDescription.AddMediaAttribute(new Sdp.Sctp.PortAttribute(sctpPort));
            }

            // Always send-and-receive, which is the only direction ProcessSdpMediaDescription
            // accepts.
            var sdpDirectionAttribute = Sdp.DirectionAttribute.GenerateDirectionAttribute(StreamDirection.SendReceive);
            sdpMediaDescription.AddMediaAttribute(sdpDirectionAttribute);

            var sdpMaxMessageSizeAttribute = new Sdp.Sctp.MaxMessageSizeAttribute(dataStreamRequirements.MaxMessageSize);
            sdpMediaDescription.AddMediaAttribute(sdpMaxMessageSizeAttribute);

            return sdpMediaDescription;
        }

        /// <summary>
        /// Returns the base error if there is one. Otherwise it checks direction and encryption
        /// before it touches SctpPort, LegacySignallingFormat or MaxMessageSize, so a rejected
        /// section leaves all three unchanged.
        /// </summary>
        public override Error ProcessSdpMediaDescription(MediaDescriptionRequirementsBase mediaRequirements, Sdp.Message sdpMessage, int index, bool isLocalDescription, bool isRenegotiation, bool isOffer) {
            var error = base.ProcessSdpMediaDescription(mediaRequirements, sdpMessage, index, isLocalDescription, isRenegotiation, isOffer);
            if (error != null) {
                return error;
            }

            var sdpMediaDescription = sdpMessage.MediaDescriptions[index];

            // The direction is taken from the media level, then the session level, and defaults to
            // SendReceive, so a section with no direction at all passes.
            var streamDirection = sdpMediaDescription.StreamDirection;
            if (streamDirection == StreamDirection.Unset) {
                streamDirection = sdpMessage.GetSessionLevelDirection();
            }
            if (streamDirection == StreamDirection.Unset) {
                streamDirection = StreamDirection.SendReceive;
            }
            if (!(streamDirection == StreamDirection.SendReceive)) {
                return new Error(
                    ErrorCode.StreamDirectionMismatch,
                    new Exception(string.Format("Data streams only support SendReceive direction; however, remote peer supplied {0} direction.", streamDirection.ToString()))
                );
            }

            if (!UseDtls) {
                return new Error(
                    ErrorCode.StreamEncryptionMismatch,
                    new Exception("Data streams must use Dtls encryption; however, the remote peer does not support it.")
                );
            }

            var sctpPort = SctpPort; // default to existing value
            var maxMessageSize = (long)-1; // default to -1 (indicating unset)
            var portAttrib = sdpMediaDescription.SctpPortAttribute;
            var mapAttrib = sdpMediaDescription.SctpMapAttribute;
            
            // sctp-port wins when both attributes are present, and in that case the legacy flag is
            // not set.
            if (portAttrib != null) {
                sctpPort = portAttrib.Port;
            }
            else if (mapAttrib != null) {
                sctpPort = mapAttrib.Port;

                if (!isLocalDescription && isOffer) {
                    LegacySignallingFormat = true;
                }
            }

            SctpPort = sctpPort;

            var maxMessageSizeAttrib = sdpMediaDescription.SctpMaxMessageSizeAttribute;
            if (maxMessageSizeAttrib != null) {
                maxMessageSize = maxMessageSizeAttrib.MaxMessageSize;
            }

            // Example: a UDP/DTLS/SCTP section with no max-message-size gets 64000, and one with 0
            // gets Sctp.Transport.Unset; a legacy DTLS/SCTP section keeps the -1 or 0 it read.
            if (sdpMediaDescription.Media.TransportProtocol == Sdp.Sctp.Media.UdpDtlsSctpTransportProtocol ||
                sdpMediaDescription.Media.TransportProtocol == Sdp.Sctp.Media.TcpDtlsSctpTransportProtocol) {
                if (maxMessageSize == -1) {
                    maxMessageSize = 64000; // default to 64000 if unset in UDP case
                }
                else if (maxMessageSize == 0) {
                    maxMessageSize = Sctp.Transport.Unset; // Unset (meaning no limit) if zero was specified in the UDP case
                }
            }

            MaxMessageSize = maxMessageSize;

            // Always null at this point, since every earlier failure has already returned.
            return error;
        }
    }
}
