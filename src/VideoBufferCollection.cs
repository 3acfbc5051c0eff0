namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// A video frame's buffers.
    /// </summary>
    public class VideoBufferCollection : MediaBufferCollection<VideoBuffer, VideoBufferCollection, VideoFormat> {
    }
}
