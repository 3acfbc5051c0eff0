namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Decompresses a codec's audio into raw audio. It learns from the frame timestamps how much
    /// audio was lost before each frame, and unless DisablePlc is set, fills that gap with
    /// silence raised ahead of the frame.
    /// </summary>
    public abstract class AudioDecoder : AudioPipe {

        private static readonly IDataBufferPool _Pool = DataBufferPool.GetTracer(typeof(AudioDecoder));

        // Timestamp the next frame has when nothing is lost; -1 until a frame with a duration.
        private long _NextTimestamp = -1;

        protected AudioDecoder(AudioFormat inputFormat, AudioFormat outputFormat) : base(inputFormat, outputFormat) {
        }

        /// <summary>
        /// Milliseconds of audio lost before the current frame and not filled yet.
        /// </summary>
        public int MissingDuration { get; protected set; }

        /// <summary>
        /// Set by a decoder that conceals losses itself.
        /// </summary>
        public bool DisablePlc { get; set; }

        // The timestamp difference is taken as 32 bits, so it survives the RTP timestamp wrapping.
        // Only frames with a buffer of this decoder's format count: a stream hands every decoder
        // of a track each frame, whatever its codec.
        public override void ProcessFrame(AudioFrame frame) {
            if (frame.GetBuffer(InputFormat) == null) {
                return;
            }
            var clockRate = InputFormat.ClockRate;
            if (_NextTimestamp != -1) {
                var gap = (int)(frame.Timestamp - _NextTimestamp);
                if (gap > 0) {
                    MissingDuration += (int)((long)gap * 1000 / clockRate);
                }
            }
            _NextTimestamp = frame.Duration > 0 ? frame.Timestamp + (long)(frame.Duration * clockRate / 1000) : -1;
            if (!DisablePlc && MissingDuration > 0) {
                var buffer = GeneratePlc(MissingDuration);
                var plcFrame = new AudioFrame(MissingDuration, buffer);
                MissingDuration = 0;
                RaiseFrame(plcFrame);
                buffer.DataBuffer.Free();
            }
            base.ProcessFrame(frame);
        }

        /// <summary>
        /// Lets a decoder read and add to its media section of a local or remote description; the
        /// base has nothing to do and no error.
        /// </summary>
        protected virtual Error DoProcessSdpMediaDescription(Sdp.MediaDescription mediaDescription, bool isOffer, bool isLocalDescription) {
            return null;
        }

        /// <summary>
        /// Silence of at least the given milliseconds in the output format, from the pool (the
        /// caller frees it). Whole samples are rounded up, so the buffer never reads as shorter.
        /// </summary>
        protected AudioBuffer GeneratePlc(int duration) {
            var config = OutputConfig;
            var samples = ((long)duration * config.ClockRate + 999) / 1000;
            var dataBuffer = _Pool.Take((int)samples * config.ChannelCount * 2, OutputFormat.LittleEndian, true);
            return new AudioBuffer(dataBuffer, OutputFormat) { GeneratedByPlc = true };
        }
    }
}
