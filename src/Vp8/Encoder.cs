namespace VALMEBEX.LiveSwitch.Vp8 {
    /// <summary>
    /// Encodes I420 video to VP8 with libvpx.
    /// </summary>
    public class Encoder : Vpx.Encoder {
        public Encoder() : base(VideoFormat.Vp8) {
        }

        public override string Label {
            get { return "VP8 Encoder"; }
        }

        public override Vpx.Codec Codec {
            get { return Vpx.Codec.Vp8; }
        }

        /// <summary>
        /// The first bit of a VP8 frame's payload header (RFC 6386, 9.1) is 0 for a key frame.
        /// </summary>
        protected override bool IsKeyFrame(DataBuffer buffer) {
            return buffer.Length > 0 && (buffer.Read8(0) & 0x01) == 0;
        }
    }
}
