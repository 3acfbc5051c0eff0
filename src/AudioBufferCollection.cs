namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// An audio frame's buffers.
    /// </summary>
    public class AudioBufferCollection : MediaBufferCollection<AudioBuffer, AudioBufferCollection, AudioFormat> {
    }
}
