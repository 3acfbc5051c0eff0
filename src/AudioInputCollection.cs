namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// The audio inputs an audio output raises its frames to.
    /// </summary>
    public class AudioInputCollection : MediaElementCollection<IAudioInput>,
        IMediaInputCollection<IAudioOutput, IAudioInput, AudioFrame, AudioBuffer, AudioBufferCollection, AudioFormat, AudioInputCollection> {
    }
}
