namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Turns audio of one format into another, such as an encoder or a decoder.
    /// </summary>
    public abstract class AudioPipe
        : MediaPipe<IAudioOutput, AudioOutputCollection, IAudioInput, AudioInputCollection, AudioPipe, AudioFrame, AudioBuffer, AudioBufferCollection, AudioFormat>, IAudioOutput, IAudioInput {

        protected AudioPipe(AudioFormat inputFormat, AudioFormat outputFormat)
            : base(inputFormat, outputFormat, new AudioOutputCollection(), new AudioInputCollection()) {
        }

        public AudioConfig Config {
            get { return OutputConfig; }
        }

        public AudioConfig OutputConfig {
            get { return OutputFormat.Config; }
        }
    }
}
