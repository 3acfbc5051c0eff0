// Stands in for the WinForms picture-box sink: WinForms runs under Mono, so it does the real
// work, turning each BGRA frame into a bitmap its PictureBoxControl shows.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.WinForms {

    public class PictureBoxSink : ViewSink<PictureBoxControl> {

        public PictureBoxSink() : base(VideoFormat.Bgra) {
            View = new PictureBoxControl { Sink = this };
            ViewScale = LayoutScale.Contain;
        }

        public override string Label {
            get { return "PictureBox Sink"; }
        }

        // A view has no outputs to choose from.
        public override Future<SinkOutput[]> GetOutputs() {
            var promise = new Promise<SinkOutput[]>();
            promise.Resolve(new SinkOutput[0]);
            return promise;
        }

        // A 32-bit ARGB bitmap is laid out B, G, R, A in memory, as BGRA is.
        protected override void DoProcessFrame(VideoFrame frame, VideoBuffer inputBuffer) {
            int width = inputBuffer.Width, height = inputBuffer.Height, stride = inputBuffer.Strides[0];
            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            var bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            var data = inputBuffer.DataBuffer;
            for (var y = 0; y < height; y++) {
                Marshal.Copy(data.Data, data.Index + y * stride, bits.Scan0 + y * bits.Stride, width * 4);
            }
            bitmap.UnlockBits(bits);
            View.ShowFrame(bitmap);
        }
    }
}
