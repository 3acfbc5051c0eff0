namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// A video element that takes frames.
    /// </summary>
    public interface IVideoInput : IVideoElement, IMediaInput<IVideoOutput, IVideoInput, VideoFrame, VideoBuffer, VideoBufferCollection, VideoFormat> {
    }
}
