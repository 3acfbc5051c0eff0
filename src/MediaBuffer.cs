namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Bytes in one format. A frame carries one buffer per format it has been through.
    /// </summary>
    public abstract class MediaBuffer<TFormat, TBuffer>
        where TFormat : MediaFormat<TFormat>
        where TBuffer : MediaBuffer<TFormat, TBuffer> {

        protected MediaBuffer(DataBuffer dataBuffer, TFormat format) {
            DataBuffer = dataBuffer;
            Format = format;
        }

        public DataBuffer DataBuffer { get; private set; }

        public TFormat Format { get; private set; }
    }
}
