namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// The video inputs a video output raises its frames to.
    /// </summary>
    public class VideoInputCollection : MediaElementCollection<IVideoInput>,
        IMediaInputCollection<IVideoOutput, IVideoInput, VideoFrame, VideoBuffer, VideoBufferCollection, VideoFormat, VideoInputCollection> {
    }
}
