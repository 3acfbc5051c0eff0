using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// A frame's buffers, in the order they were added.
    /// </summary>
    public abstract class MediaBufferCollection<TBuffer, TBufferCollection, TFormat>
        where TBuffer : MediaBuffer<TFormat, TBuffer>
        where TBufferCollection : MediaBufferCollection<TBuffer, TBufferCollection, TFormat>
        where TFormat : MediaFormat<TFormat> {

        private List<TBuffer> _Values = new List<TBuffer>();

        public TBuffer[] Values {
            get { return _Values.ToArray(); }
        }

        public void Add(TBuffer buffer) {
            _Values.Add(buffer);
        }

        // The newest buffer of an equivalent format, or the newest of all for a null format.
        public TBuffer GetBuffer(TFormat format) {
            for (var i = _Values.Count - 1; i >= 0; i--) {
                if (format == null || format.IsEquivalent(_Values[i].Format)) {
                    return _Values[i];
                }
            }
            return null;
        }
    }
}
