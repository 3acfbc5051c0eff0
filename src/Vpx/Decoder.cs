/*
 * Decodes incoming video buffers into I420 through a Native instance created with false, which is
 * set to the subclass's Codec. Unless DelayDecode is set, each buffer is decoded. A non-null
 * result is attached to the frame, raised and then freed. A keyframe request is sent whenever the
 * native side reports NeedsKeyFrame.
 */
namespace VALMEBEX.LiveSwitch.Vpx {
    public abstract class Decoder : VideoDecoder {

        private Native _Decoder;

        public abstract Codec Codec { get; }

        public bool NeedsKeyFrame {
            get { return _Decoder.NeedsKeyFrame; }
            private set { _Decoder.NeedsKeyFrame = value; }
        }

        public Decoder(VideoFormat inputFormat) : base(inputFormat, VideoFormat.I420) {
            _Decoder = new Native(false);
            _Decoder.Codec = Codec;
        }

        protected override void DoProcessFrame(VideoFrame frame, VideoBuffer inputBuffer) {
            base.DoProcessFrame(frame, inputBuffer);
            if (!DelayDecode) {
                VideoBuffer decodedBuffer = _Decoder.Decode(inputBuffer, OutputFormat);
                if (decodedBuffer != null) {
                    frame.AddBuffer(decodedBuffer);
                    RaiseFrame(frame);
                    // Freed right after RaiseFrame returns, so the decoded data is only usable
                    // during that call.
                    decodedBuffer.DataBuffer.Free();
                }
                if (NeedsKeyFrame) {
                    SendKeyFrameRequest(Label + " needs a keyframe.");
                }
            }
        }

        protected override void DoDestroy() {
            _Decoder.Destroy();
            _Decoder = null;
        }

    }

}
