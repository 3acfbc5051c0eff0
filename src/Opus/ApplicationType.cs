namespace VALMEBEX.LiveSwitch.Opus
{
    /// <summary>
    /// Application constants.
    /// </summary>
    public sealed class ApplicationType {

        private ApplicationType() { }

        /// <summary>
        /// These values are passed as they are to the native encoder as the application mode. The
        /// set is closed by the private constructors.
        /// </summary>
        private ApplicationType(int value) {
            Value = value;
        }

        private static readonly ApplicationType _Voip = new ApplicationType(2048);
        private static readonly ApplicationType _Audio = new ApplicationType(2049);
        private static readonly ApplicationType _RestrictedLowDelay = new ApplicationType(2051);

        /// <summary>
        /// Gets the value.
        /// </summary>
        public int Value { get; private set; }
        /// <summary>
        /// Gets the VOIP.
        /// </summary>
        /// <value>The VOIP.</value>
        public static ApplicationType Voip {
            get { return _Voip; }
        }
        /// <summary>
        /// Gets the audio.
        /// </summary>
        /// <value>The audio.</value>
        public static ApplicationType Audio {
            get { return _Audio; }
        }
        /// <summary>
        /// Gets the restricted low delay.
        /// </summary>
        /// <value>The restricted low delay.</value>
        public static ApplicationType RestrictedLowDelay {
            get { return _RestrictedLowDelay; }
        }
    }
}
