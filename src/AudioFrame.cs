/*
 * Pairs a collection of audio buffers with a duration in milliseconds, and clones itself.
 */
namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// A stretch of audio, Duration milliseconds long.
    /// </summary>
    public class AudioFrame : MediaFrame<AudioBuffer, AudioBufferCollection, AudioFormat, AudioFrame> {

        /// <summary>
        /// Leaves the buffer collection empty so that Clone can give CopyTo a blank frame of the
        /// same duration to fill.
        /// </summary>
        private AudioFrame(double duration) : base(new AudioBufferCollection()) {
            Duration = duration;
        }

        public AudioFrame(double duration, AudioBuffer buffer) : this(duration) {
            AddBuffer(buffer);
        }

        public double Duration { get; set; }

        public override AudioFrame Clone() {
            return CopyTo(new AudioFrame(Duration));
        }
    }
}
