namespace VALMEBEX.LiveSwitch.Opus
{
    /// <summary>
    /// Encodes 16-bit PCM frames into Opus packets, applying its EncoderConfig.
    /// </summary>
    public class Encoder : AudioEncoder {

        private Native _Encoder;
        private EncoderConfig _Config = new EncoderConfig();

        public override string Label {
            get { return "Opus Encoder"; }
        }

        /// <summary>
        /// Encodes PCM of the given configuration.
        /// </summary>
        public Encoder(AudioConfig config)
            : base(new Pcm.Format(config), new Format(config)) {
            _Encoder = new Native(true, config.ClockRate, config.ChannelCount, 20);
            _Encoder.SetEncoderConfig(_Config.GetNativeConfig());
        }

        /// <summary>
        /// A copy; changes take effect through SetCodecConfig.
        /// </summary>
        public EncoderConfig CodecConfig {
            get { return _Config.DeepCopy(); }
        }

        public void SetCodecConfig(EncoderConfig config) {
            _Encoder.SetEncoderConfig(config.GetNativeConfig());
            _Config = config.DeepCopy();
        }

        protected override void DoProcessFrame(AudioFrame frame, AudioBuffer inputBuffer) {
            var encoded = _Encoder.Encode(inputBuffer.DataBuffer);
            if (encoded == null) {
                return;
            }
            frame.AddBuffer(new AudioBuffer(encoded, OutputFormat));
            RaiseFrame(frame);
            // The encoded data is freed right after RaiseFrame returns.
            encoded.Free();
        }

        protected override void DoDestroy() {
            _Encoder.Destroy();
        }
    }
}
