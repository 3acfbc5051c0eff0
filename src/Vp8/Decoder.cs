namespace VALMEBEX.LiveSwitch.Vp8 {
    /// <summary>
    /// Decodes VP8 video to I420 with libvpx.
    /// </summary>
    public class Decoder : Vpx.Decoder {
        public Decoder() : base(VideoFormat.Vp8) {
        }

        public override string Label {
            get { return "VP8 Decoder"; }
        }

        public override Vpx.Codec Codec {
            get { return Vpx.Codec.Vp8; }
        }
    }
}
