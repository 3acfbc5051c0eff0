/*
 * Builds an audio or video SDP section from the requirements MediaStream supplies, and keeps the
 * mute flag of the last remote section it read. The base manager creates the section, this class
 * adds the media line, bandwidth, rtpmap, direction and ssrc entries, and the utility object
 * applies its changes last.
 */
namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Builds an audio or video section (RTP over the bundled transport) and reads back whether
	/// the other side mutes its media.
	/// </summary>
	internal class MediaStreamMediaDescriptionManager : MediaDescriptionManager {
		private readonly MediaStreamMediaDescriptionManagerUtility _Utility = new MediaStreamMediaDescriptionManagerUtility();

		public bool RemoteMuted { get; private set; }

		public override Sdp.MediaDescription CreateSdpMediaDescription(MediaDescriptionRequirements requirements, Sdp.Message sdpMessage, bool isOffer, bool renegotiation) {
			var sdpMediaDescription = base.CreateSdpMediaDescription(requirements, sdpMessage, isOffer, renegotiation);
			// The cast throws for any other requirements type, so callers must pass
			// MediaStreamMediaDescriptionRequirements.
			var mediaRequirements = (MediaStreamMediaDescriptionRequirements)requirements;
			var media = sdpMediaDescription.Media;
			media.MediaType = mediaRequirements.MediaType;
			media.TransportProtocol = Sdp.Rtp.Media.RtpAvpfTransportProtocol;
			// Payload types [111, 0, 101] give "111 0 101".
			media.FormatDescription = string.Join(" ", mediaRequirements.PayloadTypes);
			// A negative bandwidth, such as LocalBandwidth's default of -1, writes no b=AS line,
			// while 0 writes "b=AS:0".
			if (mediaRequirements.Bandwidth >= 0) {
				sdpMediaDescription.AddLine("b=AS:" + mediaRequirements.Bandwidth);
			}
			// Formats and PayloadTypes are parallel arrays: format i gets payload type i, so
			// PayloadTypes needs at least as many entries. A channel count is written only above
			// one, so a mono format carries none.
			for (var i = 0; i < mediaRequirements.Formats.Length; i++) {
				var format = mediaRequirements.Formats[i];
				sdpMediaDescription.AddMediaAttribute(new Sdp.Rtp.MapAttribute(mediaRequirements.PayloadTypes[i], format.Name, format.ClockRate, format.ChannelCount > 1 ? format.ChannelCount.ToString() : null));
			}
			sdpMediaDescription.AddMediaAttribute(Sdp.DirectionAttribute.GenerateDirectionAttribute(mediaRequirements.Direction));
			sdpMediaDescription.AddMediaAttribute(new Sdp.GenericAttribute("ssrc", mediaRequirements.SynchronizationSource + " cname:" + mediaRequirements.CanonicalName));
			return _Utility.UpdateSdpMediaDescription(sdpMediaDescription, mediaRequirements);
		}

		public override Error ProcessSdpMediaDescription(MediaDescriptionRequirementsBase mediaRequirements, Sdp.Message sdpMessage, int index, bool isLocalDescription, bool isRenegotiation, bool isOffer) {
			var error = base.ProcessSdpMediaDescription(mediaRequirements, sdpMessage, index, isLocalDescription, isRenegotiation, isOffer);
			// Only a remote section that was read without error updates RemoteMuted; a local
			// section keeps the earlier value.
			if (error == null && !isLocalDescription) {
				RemoteMuted = _Utility.CheckIfMuted(sdpMessage.MediaDescriptions[index]);
			}
			return error;
		}
	}
}
