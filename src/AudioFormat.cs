namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// An audio codec or sample layout with its clock rate and channel count.
    /// </summary>
    public class AudioFormat : MediaFormat<AudioFormat> {

        public AudioFormat(string name, int clockRate, int channelCount) : base(name, clockRate) {
            ChannelCount = channelCount;
        }

        public AudioFormat(string name, AudioConfig config) : this(name, config.ClockRate, config.ChannelCount) {
        }

        public int ChannelCount { get; private set; }

        /// <summary>
        /// Byte order of 16-bit samples; only raw PCM has one that matters.
        /// </summary>
        public bool LittleEndian { get; protected set; }

        public AudioConfig Config {
            get { return new AudioConfig(ClockRate, ChannelCount); }
        }

        /// <summary>
        /// The encoding parameters of an SDP rtpmap: the channel count, left out for mono.
        /// </summary>
        public string Parameters {
            get { return ChannelCount > 1 ? ChannelCount.ToString() : null; }
        }

        public override bool IsEquivalent(AudioFormat format) {
            return base.IsEquivalent(format) && ChannelCount == format.ChannelCount;
        }
    }
}
