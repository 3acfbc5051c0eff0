namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Consumes audio, such as a speaker or a recorder.
    /// </summary>
    public abstract class AudioSink
        : MediaSink<IAudioOutput, AudioOutputCollection, IAudioInput, AudioSink, AudioFrame, AudioBuffer, AudioBufferCollection, AudioFormat>, IAudioInput {

        protected AudioSink(AudioFormat inputFormat) : base(inputFormat, new AudioOutputCollection()) {
        }
    }
}
