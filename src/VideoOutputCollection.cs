namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// The video outputs a video input takes its frames from.
    /// </summary>
    public class VideoOutputCollection : MediaElementCollection<IVideoOutput>,
        IMediaOutputCollection<IVideoOutput, IVideoInput, VideoFrame, VideoBuffer, VideoBufferCollection, VideoFormat, VideoOutputCollection> {
    }
}
