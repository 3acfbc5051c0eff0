namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// What passes along a track. Each element that produces a format adds its buffer to the frame
    /// it got, so the frame gathers every format it went through.
    /// </summary>
    public abstract class MediaFrame<TBuffer, TBufferCollection, TFormat, TFrame> : Dynamic
        where TBuffer : MediaBuffer<TFormat, TBuffer>
        where TBufferCollection : MediaBufferCollection<TBuffer, TBufferCollection, TFormat>
        where TFormat : MediaFormat<TFormat>
        where TFrame : MediaFrame<TBuffer, TBufferCollection, TFormat, TFrame> {

        private TBufferCollection _Buffers;

        protected MediaFrame(TBufferCollection buffers) {
            _Buffers = buffers;
        }

        /// <summary>
        /// RTP timestamp, in units of the clock rate of the frame's formats.
        /// </summary>
        public long Timestamp { get; set; }

        public TBuffer[] Buffers {
            get { return _Buffers.Values; }
        }

        public void AddBuffer(TBuffer buffer) {
            _Buffers.Add(buffer);
        }

        public TBuffer GetBuffer(TFormat format) {
            return _Buffers.GetBuffer(format);
        }

        /// <summary>
        /// A new frame with the same timestamp and buffers (the buffers themselves are shared).
        /// </summary>
        public abstract TFrame Clone();

        protected TFrame CopyTo(TFrame frame) {
            frame.Timestamp = Timestamp;
            foreach (var buffer in Buffers) {
                frame.AddBuffer(buffer);
            }
            return frame;
        }
    }
}
