namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// An element of a video pipeline.
    /// </summary>
    public interface IVideoElement : IMediaElement {
    }
}
