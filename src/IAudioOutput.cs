namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// An audio element that raises frames.
    /// </summary>
    public interface IAudioOutput : IAudioElement, IMediaOutput<IAudioOutput, IAudioInput, AudioFrame, AudioBuffer, AudioBufferCollection, AudioFormat> {

        /// <summary>
        /// Clock rate and channel count of the output format.
        /// </summary>
        AudioConfig Config { get; }
    }
}
