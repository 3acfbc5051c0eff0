namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Audio bytes in one format, marked when a decoder made them up for lost packets.
    /// </summary>
    public class AudioBuffer : MediaBuffer<AudioFormat, AudioBuffer> {

        public AudioBuffer(DataBuffer dataBuffer, AudioFormat format) : base(dataBuffer, format) {
        }

        /// <summary>
        /// Made by packet loss concealment, in place of audio that never arrived.
        /// </summary>
        public bool GeneratedByPlc { get; set; }

        /// <summary>
        /// Recovered from the forward error correction data of a later packet.
        /// </summary>
        public bool RecoveredByFec { get; set; }
    }
}
