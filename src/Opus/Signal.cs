namespace VALMEBEX.LiveSwitch.Opus
{
    /// <summary>
    /// Signal constants.
    /// </summary>
    public sealed class Signal {
        private Signal() { }

        /// <summary>
        /// The value goes to the native encoder as it is. Auto borrows the shared OpusAuto value,
        /// so it stays equal to the Auto used by Bandwidth and EncoderConfig.
        /// </summary>
        private Signal(int value) {
            Value = value;
        }

        private static readonly Signal _Auto = new Signal(OpusAuto.Value);
        private static readonly Signal _Voice = new Signal(3001);
        private static readonly Signal _Music = new Signal(3002);

        /// <summary>
        /// Gets the value.
        /// </summary>
        public int Value { get; private set; }
        /// <summary>
        /// Gets the auto.
        /// </summary>
        /// <value>The auto.</value>
        public static Signal Auto {
            get { return _Auto; }
        }
        /// <summary>
        /// Gets the voice.
        /// </summary>
        /// <value>The voice.</value>
        public static Signal Voice {
            get { return _Voice; }
        }
        /// <summary>
        /// Gets the music.
        /// </summary>
        /// <value>The music.</value>
        public static Signal Music {
            get { return _Music; }
        }
    }
}
