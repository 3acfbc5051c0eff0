namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Consumes video, such as a view or a recorder.
    /// </summary>
    public abstract class VideoSink
        : MediaSink<IVideoOutput, VideoOutputCollection, IVideoInput, VideoSink, VideoFrame, VideoBuffer, VideoBufferCollection, VideoFormat>, IVideoInput {

        protected VideoSink(VideoFormat inputFormat) : base(inputFormat, new VideoOutputCollection()) {
        }
    }
}
