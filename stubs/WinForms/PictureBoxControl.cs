// Stands in for the WinForms picture-box view: WinForms runs under Mono, so it does the real
// work, drawing the frames its PictureBoxSink hands it, scaled and mirrored as the sink says.
using System.Drawing;
using System.Windows.Forms;

namespace VALMEBEX.LiveSwitch.WinForms {

    public class PictureBoxControl : PictureBox {

        private readonly object _Lock = new object();

        private Bitmap _Frame;

        public PictureBoxControl() {
            BackColor = Color.Black;
        }

        internal PictureBoxSink Sink { get; set; }

        public int VideoWidth { get; private set; }

        public int VideoHeight { get; private set; }

        /// <summary>
        /// Raised when the size of the video shown changes.
        /// </summary>
        public event Action0 OnVideoResize;

        // Takes the bitmap over; painting follows on the control's own thread.
        internal void ShowFrame(Bitmap frame) {
            bool resized;
            lock (_Lock) {
                if (_Frame != null) {
                    _Frame.Dispose();
                }
                _Frame = frame;
                resized = frame.Width != VideoWidth || frame.Height != VideoHeight;
                VideoWidth = frame.Width;
                VideoHeight = frame.Height;
            }
            // Once the control has a window, the resize event and the repaint happen on its thread.
            MethodInvoker show = () => {
                if (resized) {
                    OnVideoResize?.Invoke();
                }
                Invalidate();
            };
            try {
                if (IsHandleCreated) {
                    BeginInvoke(show);
                } else {
                    show();
                }
            } catch (System.InvalidOperationException) {
                // The window went away while the frame was on its way.
            }
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            lock (_Lock) {
                if (_Frame == null) {
                    return;
                }
                var area = ClientRectangle;
                var scale = Sink == null ? LayoutScale.Contain : Sink.ViewScale;
                float x = (float)area.Width / _Frame.Width, y = (float)area.Height / _Frame.Height;
                if (scale != LayoutScale.Stretch) {
                    x = y = scale == LayoutScale.Cover ? System.Math.Max(x, y) : System.Math.Min(x, y);
                }
                float width = _Frame.Width * x, height = _Frame.Height * y;
                if (Sink != null && Sink.ViewMirror) {
                    e.Graphics.TranslateTransform(area.Width, 0);
                    e.Graphics.ScaleTransform(-1, 1);
                }
                e.Graphics.DrawImage(_Frame, (area.Width - width) / 2, (area.Height - height) / 2, width, height);
            }
        }
    }
}
