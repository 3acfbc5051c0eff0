namespace VALMEBEX.LiveSwitch.Opus
{
    /// <summary>
    /// The integer settings EncoderConfig writes, in libopus's own constants. The defaults
    /// match EncoderConfig's: VoIP, voice, frame duration from the argument, full band; with
    /// in-band FEC on for an expected 5% loss, VBR, and complexity 10.
    /// </summary>
    internal class NativeEncoderConfig {
        public int Application = 2048;
        public int ForceChannels = OpusAuto.Value;
        public int MaxBandwidth = 1105;
        public int Bandwidth = 1105;
        public int Dtx = 0;
        public int Complexity = 10;
        public int ForwardErrorCorrection = 1;
        public int PacketLossPercent = 5;
        public int IsVbr = 1;
        public int UseConstrainedVBR = 1;
        public int Signal = 3001;
        public int ExpertFrameDuration = 5000;
        public int IsPredictionDisabled = 0;

        public NativeEncoderConfig DeepCopy() {
            return (NativeEncoderConfig)MemberwiseClone();
        }
    }
}
