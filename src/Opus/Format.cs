namespace VALMEBEX.LiveSwitch.Opus
{
    /// <summary>
    /// The Opus format: "opus" at 48 kHz with two channels (RFC 7587), or at the rate and channel
    /// count of a given configuration.
    /// </summary>
    public class Format : AudioFormat {
        public Format() : this(new AudioConfig(48000, 2)) {
        }

        public Format(AudioConfig config) : base("opus", config) {
        }
    }
}
