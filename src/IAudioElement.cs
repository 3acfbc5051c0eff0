namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// An element of an audio pipeline.
    /// </summary>
    public interface IAudioElement : IMediaElement {
    }
}
