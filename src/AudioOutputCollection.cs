namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// The audio outputs an audio input takes its frames from.
    /// </summary>
    public class AudioOutputCollection : MediaElementCollection<IAudioOutput>,
        IMediaOutputCollection<IAudioOutput, IAudioInput, AudioFrame, AudioBuffer, AudioBufferCollection, AudioFormat, AudioOutputCollection> {
    }
}
