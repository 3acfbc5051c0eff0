/*
 * One video picture whose buffers sit in a VideoBufferCollection. It is built from one buffer, or
 * cloned by copying into a fresh empty frame.
 */
namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// One picture of a video.
    /// </summary>
    public class VideoFrame : MediaFrame<VideoBuffer, VideoBufferCollection, VideoFormat, VideoFrame> {

        private VideoFrame() : base(new VideoBufferCollection()) {
        }

        public VideoFrame(VideoBuffer buffer) : this() {
            AddBuffer(buffer);
        }

        public override VideoFrame Clone() {
            return CopyTo(new VideoFrame());
        }
    }
}
