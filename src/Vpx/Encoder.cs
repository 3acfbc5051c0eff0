/*
 * Encodes I420 frames into the output format through a Native instance created with true. Before
 * each encode, a positive TargetOutputBitrate that differs from Bitrate is pushed to the native
 * encoder. The encoded buffer is then attached to the frame, raised and freed. Settings live in a
 * private EncoderConfig that changes only when the native side accepts a new one, and Quality
 * reads and writes its MaxQuantizer.
 */
using System;

namespace VALMEBEX.LiveSwitch.Vpx {

    public abstract class Encoder : VideoEncoder {

        private EncoderConfig _Config;
        private Native _Encoder;

        public abstract Codec Codec { get; }

        protected abstract bool IsKeyFrame(DataBuffer buffer);

        public EncoderConfig CodecConfig {
            // Returns a copy, so edits to it have no effect until they are passed back through
            // SetCodecConfig.
            get { return _Config.DeepCopy(); }
        }

        public override bool ForceKeyFrame {
            get { return _Encoder.ForceKeyFrame; }
            set { _Encoder.ForceKeyFrame = value; }
        }

        public double Quality {
            get {
                // Maps MaxQuantizer 31 to 1.0 and 63 to 0.0; for example, 47 gives 1 - 16/32 =
                // 0.5.
                return (1.0 - (_Config.MaxQuantizer - 31) / 32.0);
            }
            set {
                var validatedValue = value < 0.0 ? 0.0 : value > 1.0 ? 1.0 : value;
                // The input is clamped to 0..1 and the cast truncates: 0.3 gives (int)22.4 = 22
                // and quantizer 53, which reads back as 0.3125, so the getter need not return the
                // value that was set.
                var mult = (int)(((1.0 - validatedValue) * 32.0));
                var quantizer = 31 + mult;
                if (quantizer != _Config.MaxQuantizer) {
                    var config = _Config.DeepCopy();
                    config.MaxQuantizer = quantizer;
                    // If the native side refuses, the previous configuration stays in place and an
                    // exception is thrown.
                    if (SetCodecConfig(config) != 0) {
                        throw new Exception("Unable to update " + Label + " configuration.");
                    }
                }
            }
        }
        
        public Encoder(VideoFormat outputFormat) : base(VideoFormat.I420, outputFormat) {
            _Encoder = new Native(true);
            _Encoder.Codec = Codec;
            _Config = new EncoderConfig();
            SetCodecConfig(_Config);
            TargetBitrate = 768;
        }

        public int SetCodecConfig(EncoderConfig config) {
            var result = _Encoder.SetEncoderConfig(config.GetNativeConfig());
            if (result == 0) {
                // Only an accepted configuration is stored, as a copy detached from the caller's
                // object.
                _Config = config.DeepCopy();
            }
            return result;
        }

        protected override void DoProcessFrame(VideoFrame frame, VideoBuffer inputBuffer) {
            int currentBitrate = Bitrate;
            int bitrate = TargetOutputBitrate;
            if (bitrate > 0 && bitrate != currentBitrate) {
                // Skips the log on the first assignment, while Bitrate is still 0 or below.
                if (currentBitrate > 0) {
                    Log.Debug(String.Format("Changing {0} bitrate from {1}kbps to {2}kbps.", Label, currentBitrate.ToString(), bitrate.ToString()));
                }
                _Encoder.Bitrate = bitrate;
                Bitrate = bitrate;
            }
            VideoBuffer encodedBuffer = _Encoder.Encode(inputBuffer.ToPlanar(), OutputFormat);
            if (encodedBuffer != null) {
                if (IsKeyFrame(encodedBuffer.DataBuffer)) {
                    Log.Debug(String.Format("{0} generated keyframe.", Label));
                }
                frame.AddBuffer(encodedBuffer);
                RaiseFrame(frame);
                encodedBuffer.DataBuffer.Free();
            }
        }

        protected override void DoDestroy() {
            _Encoder.Destroy();
            _Encoder = null;
        }
    }
}
