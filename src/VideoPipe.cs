namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Turns video of one format into another, such as an encoder, a decoder or a converter.
    /// </summary>
    public abstract class VideoPipe
        : MediaPipe<IVideoOutput, VideoOutputCollection, IVideoInput, VideoInputCollection, VideoPipe, VideoFrame, VideoBuffer, VideoBufferCollection, VideoFormat>, IVideoOutput, IVideoInput {

        protected VideoPipe(VideoFormat inputFormat, VideoFormat outputFormat)
            : base(inputFormat, outputFormat, new VideoOutputCollection(), new VideoInputCollection()) {
        }
    }
}
