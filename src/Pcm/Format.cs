namespace VALMEBEX.LiveSwitch.Pcm {

    /// <summary>
    /// Raw audio: interleaved signed 16-bit little-endian samples.
    /// </summary>
    public class Format : AudioFormat {

        public Format(AudioConfig config) : base("PCM", config) {
            LittleEndian = true;
        }
    }
}
