namespace VALMEBEX.LiveSwitch.Vpx {
    /// <summary>
    /// The fields of libvpx's encoder configuration (vpx_codec_enc_cfg_t) that EncoderConfig
    /// names, plus the CPU speed control. The defaults are libvpx's own, except those set for
    /// real-time use: one pass with no lag, error resilience, a 90 kHz time base and a quantizer
    /// range of 2 to 56.
    /// </summary>
    internal class NativeEncoderConfig {
        public int BitDepth = 8;
        public int InputBitDepth = 8;
        public int LagInFrames = 0;
        public int Threads = 1;
        public int DropFrameThreshold = 0;
        public int ResizeAllowed = 0;
        public int ScaledWidth = 1;
        public int ScaledHeight = 1;
        public int ResizeUpThreshold = 60;
        public int ResizeDownThreshold = 30;
        public int MinQuantizer = 2;
        public int MaxQuantizer = 56;
        public int UndershootPercentage = 100;
        public int OvershootPercentage = 15;
        public int Profile = 0;
        public int ErrorResilient = 1;
        public int TimebaseNumerator = 1;
        public int TimebaseDenominator = 90000;
        public int Usage = 0;
        public int EndUsage = 1;
        public int BufferSize = 1000;
        public int BufferInitialSize = 500;
        public int BufferOptimalSize = 600;
        public int Cpu = -6;
        public int KeyframeMode = 1;
        public int KeyframeMinDistance = 0;
        public int KeyframeMaxDistance = 3000;
        public int SpatialLayers = 1;
        public int[] SpatialEnableAutoAltRef = new int[5];
        public int[] SpatialTargetBitrate = new int[5];
        public int TemporalLayers = 1;
        public int TemporalLayerMode = 0;
        public int TemporalPeriodicity = 0;
        public int[] TemporalTargetBitrate = new int[5];
        public int[] TemporalRateDecimator = new int[5];
        public int[] TemporalPattern = new int[16];
        public int[] LayerTargetBitrate = new int[12];

        /// <summary>
        /// A copy whose arrays are copies too.
        /// </summary>
        public NativeEncoderConfig DeepCopy() {
            var copy = (NativeEncoderConfig)MemberwiseClone();
            copy.SpatialEnableAutoAltRef = Copy(SpatialEnableAutoAltRef);
            copy.SpatialTargetBitrate = Copy(SpatialTargetBitrate);
            copy.TemporalTargetBitrate = Copy(TemporalTargetBitrate);
            copy.TemporalRateDecimator = Copy(TemporalRateDecimator);
            copy.TemporalPattern = Copy(TemporalPattern);
            copy.LayerTargetBitrate = Copy(LayerTargetBitrate);
            return copy;
        }

        private static int[] Copy(int[] array) {
            return array == null ? null : (int[])array.Clone();
        }
    }
}
