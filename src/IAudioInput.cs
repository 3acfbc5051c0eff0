namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// An audio element that takes frames.
    /// </summary>
    public interface IAudioInput : IAudioElement, IMediaInput<IAudioOutput, IAudioInput, AudioFrame, AudioBuffer, AudioBufferCollection, AudioFormat> {
    }
}
