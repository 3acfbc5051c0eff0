namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Produces video, such as a camera or a screen capture.
    /// </summary>
    public abstract class VideoSource
        : MediaSource<IVideoOutput, IVideoInput, VideoInputCollection, VideoSource, VideoFrame, VideoBuffer, VideoBufferCollection, VideoFormat>, IVideoOutput {

        protected VideoSource(VideoFormat outputFormat) : base(outputFormat, new VideoInputCollection()) {
        }
    }
}
