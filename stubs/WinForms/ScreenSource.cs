// Stands in for the WinForms screen-capture source: WinForms and System.Drawing run under Mono,
// so it does the real work, copying the primary screen (Graphics.CopyFromScreen) into BGRA
// frames at its frame rate while started.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VALMEBEX.LiveSwitch.WinForms {

    public class ScreenSource : VideoSource {

        private FrameTimer _Timer;

        public ScreenSource(double frameRate) : base(VideoFormat.Bgra) {
            Input = new SourceInput("primary-screen", "Primary Screen");
            _Timer = new FrameTimer(1000 / frameRate, Capture);
        }

        public override string Label {
            get { return "Screen Source"; }
        }

        public override Future<SourceInput[]> GetInputs() {
            var promise = new Promise<SourceInput[]>();
            promise.Resolve(new[] { new SourceInput("primary-screen", "Primary Screen") });
            return promise;
        }

        public override Future<object> Start() {
            _Timer.Start();
            return base.Start();
        }

        public override Future<object> Stop() {
            _Timer.Stop();
            return base.Stop();
        }

        protected override void DoDestroy() {
            _Timer.Stop();
        }

        // A 32-bit ARGB bitmap is laid out B, G, R, A in memory.
        private void Capture() {
            var bounds = Screen.PrimaryScreen.Bounds;
            using (var bitmap = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb)) {
                using (var graphics = Graphics.FromImage(bitmap)) {
                    graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                }
                var bits = bitmap.LockBits(new Rectangle(Point.Empty, bounds.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var data = new byte[bits.Stride * bounds.Height];
                Marshal.Copy(bits.Scan0, data, 0, data.Length);
                bitmap.UnlockBits(bits);
                RaiseFrame(new VideoFrame(new VideoBuffer(bounds.Width, bounds.Height, new[] { DataBuffer.Wrap(data) }, new[] { bits.Stride }, VideoFormat.Bgra)));
            }
        }
    }
}
