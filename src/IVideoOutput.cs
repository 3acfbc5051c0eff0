namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// A video element that raises frames.
    /// </summary>
    public interface IVideoOutput : IVideoElement, IMediaOutput<IVideoOutput, IVideoInput, VideoFrame, VideoBuffer, VideoBufferCollection, VideoFormat> {
    }
}
