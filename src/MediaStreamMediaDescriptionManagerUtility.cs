/*
 * Sets and reads the mute flag on an SDP media section for media streams.
 */
namespace VALMEBEX.LiveSwitch {
    internal class MediaStreamMediaDescriptionManagerUtility {

        /// <summary>
        /// Adds a muted attribute only when the stream is muted locally; otherwise the section is
        /// unchanged. The same instance is returned.
        /// </summary>
        internal Sdp.MediaDescription UpdateSdpMediaDescription(Sdp.MediaDescription mediaDescription, IMediaStreamMediaDescriptionRequirementsBase requirements) {
            if (requirements.LocalMuted) {
                mediaDescription.AddMediaAttribute(new Sdp.MutedAttribute(true));
            }
            return mediaDescription;
        }

        internal bool CheckIfMuted(Sdp.MediaDescription sdpMediaDescription) {
            return sdpMediaDescription.IsMuted;
        }

        internal void SetMuted(bool muted, Sdp.MediaDescription sdpMediaDescription){
            sdpMediaDescription.IsMuted = muted;
        }
    }
}
