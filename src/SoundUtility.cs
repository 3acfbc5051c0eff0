namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Sizes of raw 16-bit audio.
    /// </summary>
    public static class SoundUtility {

        /// <summary>
        /// Whole milliseconds held by dataLength bytes of 16-bit samples in the given config, e.g.
        /// 1920 bytes of 48 kHz mono are 20 ms.
        /// </summary>
        public static int CalculateDuration(int dataLength, AudioConfig config) {
            return (int)((long)dataLength * 1000 / ((long)config.ClockRate * config.ChannelCount * 2));
        }
    }
}
