namespace VALMEBEX.LiveSwitch.Opus
{
    /// <summary>
    /// Frame duration constants.
    /// </summary>
    public sealed class ExpertFrameDuration {
        private ExpertFrameDuration() { }

        /// <summary>
        /// The private constructors and the static readonly instances act as a closed set, so
        /// callers can only pick one of these values and cannot make new ones.
        /// </summary>
        private ExpertFrameDuration(int value) {
            Value = value;
        }

        /// <summary>
        /// Argument means the frame duration comes from the frame size passed to each encode call,
        /// not from a fixed setting; this is the default that EncoderConfig uses.
        /// </summary>
        private static readonly ExpertFrameDuration _Argument = new ExpertFrameDuration(5000);
        /// <summary>
        /// The values run one after another from Size2_5ms to Size60ms, and Variable stands apart
        /// from them. The numbers are handed straight to the native encoder, so they must not be
        /// renumbered.
        /// </summary>
        private static readonly ExpertFrameDuration _Size2_5ms = new ExpertFrameDuration(5001);
        private static readonly ExpertFrameDuration _Size5ms = new ExpertFrameDuration(5002);
        private static readonly ExpertFrameDuration _Size10ms = new ExpertFrameDuration(5003);
        private static readonly ExpertFrameDuration _Size20ms = new ExpertFrameDuration(5004);
        private static readonly ExpertFrameDuration _Size40ms = new ExpertFrameDuration(5005);
        private static readonly ExpertFrameDuration _Size60ms = new ExpertFrameDuration(5006);
        private static readonly ExpertFrameDuration _Variable = new ExpertFrameDuration(5010);

        /// <summary>
        /// Gets the value.
        /// </summary>
        public int Value { get; private set; }
        /// <summary>
        /// Gets the argument.
        /// </summary>
        /// <value>The argument.</value>
        public static ExpertFrameDuration Argument {
            get { return _Argument; }
        }
        /// <summary>
        /// Gets the size2 5ms.
        /// </summary>
        /// <value>The size2 5ms.</value>
        public static ExpertFrameDuration Size2_5ms {
            get { return _Size2_5ms; }
        }
        /// <summary>
        /// Gets the size5ms.
        /// </summary>
        /// <value>The size5ms.</value>
        public static ExpertFrameDuration Size5ms {
            get { return _Size5ms; }
        }
        /// <summary>
        /// Gets the size10ms.
        /// </summary>
        /// <value>The size10ms.</value>
        public static ExpertFrameDuration Size10ms {
            get { return _Size10ms; }
        }
        /// <summary>
        /// Gets the size20ms.
        /// </summary>
        /// <value>The size20ms.</value>
        public static ExpertFrameDuration Size20ms {
            get { return _Size20ms; }
        }
        /// <summary>
        /// Gets the size40ms.
        /// </summary>
        /// <value>The size40ms.</value>
        public static ExpertFrameDuration Size40ms {
            get { return _Size40ms; }
        }
        /// <summary>
        /// Gets the size60ms.
        /// </summary>
        /// <value>The size60ms.</value>
        public static ExpertFrameDuration Size60ms {
            get { return _Size60ms; }
        }
        /// <summary>
        /// Gets the variable.
        /// </summary>
        /// <value>The variable.</value>
        public static ExpertFrameDuration Variable {
            get { return _Variable; }
        }
    }
}
