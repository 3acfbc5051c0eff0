/*
 * Base for audio producers, bound at construction to one output format.
 */
namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Produces audio, such as a microphone.
    /// </summary>
    public abstract class AudioSource
        : MediaSource<IAudioOutput, IAudioInput, AudioInputCollection, AudioSource, AudioFrame, AudioBuffer, AudioBufferCollection, AudioFormat>, IAudioOutput {

        protected AudioSource(AudioFormat outputFormat) : base(outputFormat, new AudioInputCollection()) {
        }

        /// <summary>
        /// Each read returns a new config built from that format's clock rate and channel count.
        /// </summary>
        public AudioConfig Config {
            get { return OutputFormat.Config; }
        }
    }
}
