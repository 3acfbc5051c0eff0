namespace VALMEBEX.LiveSwitch.Opus
{
    /// <summary>
    /// Automatic setting constant.
    /// </summary>
    internal static class OpusAuto {

        /// <summary>
        /// Gets the value.
        /// </summary>
        public static int Value {
            // This is a sentinel shared by Signal.Auto, Bandwidth.Auto and EncoderConfig.Auto. It
            // is a negative number so it cannot be mistaken for any of the named constants.
            get { return -1000; }
        }
    }
}
