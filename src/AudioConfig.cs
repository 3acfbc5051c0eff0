/*
 * Describes an audio format by clock rate and channel count, and adds the channel count to the
 * base equivalence check and to the text form.
 */
namespace VALMEBEX.LiveSwitch {
    public class AudioConfig : MediaConfig<AudioConfig> {

        public int ChannelCount { get; private set; }

        public AudioConfig(int clockRate, int channelCount) : base(clockRate) {
            ChannelCount = channelCount;
        }

        public override string ToString() {
            return string.Format("Clock Rate: {0}, Channel Count: {1}", ClockRate.ToString(), ChannelCount.ToString());
        }

        /// <summary>
        /// The configs are equivalent only when the base check passes and the channel counts match;
        /// for example, 48000 Hz stereo against 48000 Hz mono is not equivalent.
        /// </summary>
        public override bool IsEquivalent(AudioConfig config) {
            if (!base.IsEquivalent(config)) {
                return false;
            }
            return ChannelCount == config.ChannelCount;
        }
    }
}
