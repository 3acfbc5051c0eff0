namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Decompresses a codec's video into raw video, and asks the sender for a key frame when it
    /// cannot go on without one.
    /// </summary>
    public abstract class VideoDecoder : VideoPipe {

        protected VideoDecoder(VideoFormat inputFormat, VideoFormat outputFormat) : base(inputFormat, outputFormat) {
        }

        /// <summary>
        /// While set, frames are taken but not decoded.
        /// </summary>
        public bool DelayDecode { get; set; }

        /// <summary>
        /// Raised with the reason when the decoder needs a key frame; the stream passes it on to
        /// the sender.
        /// </summary>
        public event Action1<string> OnKeyFrameRequest;

        protected void SendKeyFrameRequest(string reason) {
            Log.Debug(reason);
            var handler = OnKeyFrameRequest;
            if (handler != null) {
                handler(reason);
            }
        }

        // Nothing is common to every codec before decoding; a decoder calls this first.
        protected override void DoProcessFrame(VideoFrame frame, VideoBuffer inputBuffer) {
        }
    }
}
