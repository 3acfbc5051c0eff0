namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Compresses raw video into a codec's format, at a bitrate in kbps.
    /// </summary>
    public abstract class VideoEncoder : VideoPipe {

        protected VideoEncoder(VideoFormat inputFormat, VideoFormat outputFormat) : base(inputFormat, outputFormat) {
        }

        /// <summary>
        /// Makes the next encoded frame a key frame.
        /// </summary>
        public abstract bool ForceKeyFrame { get; set; }

        public int TargetBitrate { get; set; }

        /// <summary>
        /// The bitrate the encoder is to produce: the target bitrate.
        /// </summary>
        public int TargetOutputBitrate {
            get { return TargetBitrate; }
        }

        /// <summary>
        /// The bitrate the encoder was last set to; 0 before the first frame.
        /// </summary>
        public int Bitrate { get; protected set; }
    }
}
