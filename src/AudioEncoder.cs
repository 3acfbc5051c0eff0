namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Compresses raw audio into a codec's format.
    /// </summary>
    public abstract class AudioEncoder : AudioPipe {

        protected AudioEncoder(AudioFormat inputFormat, AudioFormat outputFormat) : base(inputFormat, outputFormat) {
        }
    }
}
