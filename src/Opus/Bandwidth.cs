namespace VALMEBEX.LiveSwitch.Opus
{
    /// <summary>
    /// Bandwidth constants.
    /// </summary>
    public sealed class Bandwidth {
        private Bandwidth() { }

        /// <summary>
        /// Auto uses the shared OpusAuto value. The named bands have consecutive values, from
        /// NarrowBand as the narrowest up to FullBand as the widest.
        /// </summary>
        private Bandwidth(int value) {
            Value = value;
        }

        /// <summary>
        /// Each value is passed as it is into the native config through EncoderConfig.Bandwidth or
        /// EncoderConfig.MaxBandwidth, so the numbers are part of the native interface.
        /// </summary>
        private static readonly Bandwidth _Auto = new Bandwidth(OpusAuto.Value);
        private static readonly Bandwidth _NarrowBand = new Bandwidth(1101);
        private static readonly Bandwidth _MediumBand = new Bandwidth(1102);
        private static readonly Bandwidth _WideBand = new Bandwidth(1103);
        private static readonly Bandwidth _SuperWideBand = new Bandwidth(1104);
        private static readonly Bandwidth _FullBand = new Bandwidth(1105);

        /// <summary>
        /// Gets the value.
        /// </summary>
        public int Value { get; private set; }

        /// <summary>
        /// Gets the auto.
        /// </summary>
        /// <value>The auto.</value>
        public static Bandwidth Auto {
            get { return _Auto; }
        }

        /// <summary>
        /// Gets the narrow band.
        /// </summary>
        /// <value>The narrow band.</value>
        public static Bandwidth NarrowBand {
            get { return _NarrowBand; }
        }

        /// <summary>
        /// Gets the medium band.
        /// </summary>
        /// <value>The medium band.</value>
        public static Bandwidth MediumBand {
            get { return _MediumBand; }
        }

        /// <summary>
        /// Gets the wide band.
        /// </summary>
        /// <value>The wide band.</value>
        public static Bandwidth WideBand {
            get { return _WideBand; }
        }

        /// <summary>
        /// Gets the super wide band.
        /// </summary>
        /// <value>The super wide band.</value>
        public static Bandwidth SuperWideBand {
            get { return _SuperWideBand; }
        }

        /// <summary>
        /// Gets the full band.
        /// </summary>
        /// <value>The full band.</value>
        public static Bandwidth FullBand {
            get { return _FullBand; }
        }
    }
}
