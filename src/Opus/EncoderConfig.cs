/*
 * Holds Opus encoder settings in two layers: the typed constant objects (application, signal,
 * frame duration, bandwidths) kept in fields for the getters, and the integer values that their
 * setters write into a NativeEncoderConfig. Integer and boolean properties read and write the
 * native config directly, with booleans stored as 1 or 0. GetNativeConfig hands out the native
 * object itself, while DeepCopy produces an independent configuration.
 */
namespace VALMEBEX.LiveSwitch.Opus
{
    /// <summary>
    /// Configuration for the Opus encoder.
    /// </summary>
    public sealed class EncoderConfig {

        private ApplicationType _Application;
        private Signal _Signal;
        private ExpertFrameDuration _ExpertFrameDuration;
        private Bandwidth _MaxBandwidth;
        private Bandwidth _Bandwidth;

        /// <summary>
        /// Holds the integer form of every setting; this is the object GetNativeConfig returns.
        /// </summary>
        private NativeEncoderConfig _Config = new NativeEncoderConfig();

        /// <summary>
        /// Initializes an instance of an Opus encoder config.
        /// </summary>
        public EncoderConfig() {
            // Only the typed fields are set here; the native config keeps its own initial values
            // until the matching setter is called.
            _Application = ApplicationType.Voip;
            _Signal = Signal.Voice;
            _ExpertFrameDuration = ExpertFrameDuration.Argument;
            _MaxBandwidth = Bandwidth.FullBand;
            _Bandwidth = Bandwidth.FullBand;
        }

        /// <summary>
        /// Automatic setting.
        /// </summary>
        public static int Auto {
            // Returns the shared automatic constant, the same value used by Bandwidth.Auto and
            // Signal.Auto.
            get { return OpusAuto.Value; }
        }

        /// <summary>
        /// Application type.
        /// </summary>
        public ApplicationType Application {
            get {
                return _Application;
            }
            set {
                // Both layers are updated together so the getter and the native config stay in
                // step; the same pattern is repeated in the other typed setters.
                _Application = value;
                _Config.Application = value.Value; 
            }
        }

        /// <summary>
        /// Number of channel.
        /// </summary>
        public int ForceChannels {
            get {
                return _Config.ForceChannels;
            }
            set {
                _Config.ForceChannels = value; 
            }
        }

        /// <summary>
        /// Maximum bandwidth.
        /// </summary>
        public Bandwidth MaxBandwidth {
            get {
                return _MaxBandwidth;
            }
            set {
                _MaxBandwidth = value;
                _Config.MaxBandwidth = value.Value; 
            }
        }
        
        /// <summary>
        /// Bandwidth.
        /// </summary>
        public Bandwidth Bandwidth {
            get {
                return _Bandwidth;
            }
            set {
                _Bandwidth = value;
                _Config.Bandwidth = value.Value;
            }
        }

        /// <summary>
        /// Discontinuous transmission.
        /// </summary>
        public int Dtx {
            get { 
                return _Config.Dtx;
            }
            set { 
                _Config.Dtx = value; 
            }
        }

        /// <summary>
        /// Complexity.
        /// </summary>
        public int Complexity {
            get { 
                return _Config.Complexity; 
            }
            set { 
                _Config.Complexity = value; 
            }
        }

        /// <summary>
        /// Forward error correction.
        /// </summary>
        public bool ForwardErrorCorrection {
            get { 
                // Any stored value other than 1 reads as false.
                return _Config.ForwardErrorCorrection == 1; 
            }
            set { 
                // true is stored as 1 and false as 0, the same encoding used by the other boolean
                // properties.
                _Config.ForwardErrorCorrection = value ? 1 : 0; 
            }
        }

        /// <summary>
        /// Packet loss percentage.
        /// </summary>
        public int PacketLossPercent {
            get { 
                return _Config.PacketLossPercent; 
            }
            set { 
                _Config.PacketLossPercent = value; 
            }
        }
        
        /// <summary>
        /// Is variable bit rate.
        /// </summary>
        public bool IsVbr {
            get { 
                return _Config.IsVbr == 1; 
            }
            set { 
                _Config.IsVbr = value ? 1 : 0; 
            }
        }

        /// <summary>
        /// Use constrained variable bit rate.
        /// </summary>
        public bool UseConstrainedVBR {
            get { 
                return _Config.UseConstrainedVBR == 1; 
            }
            set {
                _Config.UseConstrainedVBR = value ? 1 : 0; 
            }
        }

        /// <summary>
        /// Signal type.
        /// </summary>
        public Signal Signal {
            get {
                return _Signal;
            }
            set {
                _Signal = value;
                _Config.Signal = value.Value; 
            }
        }

        /// <summary>
        /// Expert frame duration.
        /// </summary>
        public ExpertFrameDuration ExpertFrameDuration {
            get {
                return _ExpertFrameDuration;
            }
            set {
                _ExpertFrameDuration = value;
                _Config.ExpertFrameDuration = value.Value; 
            }
        }

        /// <summary>
        /// Is prediction disabled.
        /// </summary>
        public bool IsPredictionDisabled {
            get { 
                return _Config.IsPredictionDisabled == 1; 
            }
            set { 
                _Config.IsPredictionDisabled = value ? 1 : 0; 
            }
        }

        /// <summary>
        /// Returns the live object rather than a copy, so later setter calls are visible to whoever
        /// holds it.
        /// </summary>
        internal NativeEncoderConfig GetNativeConfig() { 
            return _Config;
        }

        /// <summary>
        /// The typed fields can be shared by reference because their Value setters are private; the
        /// native config is copied through its own DeepCopy so the two configurations do not affect
        /// each other.
        /// </summary>
        public EncoderConfig DeepCopy() {
            // The constructor's defaults are overwritten by the assignments that follow.
            var encoderConfig = new EncoderConfig();
            encoderConfig._Application = _Application;
            encoderConfig._Signal = _Signal;
            encoderConfig._ExpertFrameDuration = _ExpertFrameDuration;
            encoderConfig._MaxBandwidth = _MaxBandwidth;
            encoderConfig._Bandwidth = _Bandwidth;
            encoderConfig._Config = _Config.DeepCopy();
            return encoderConfig;
        }
    }
}
