// Stands in for the AForge.NET camera source (a webcam): no camera here, so it produces a
// moving test pattern (colour bars with a white bar sweeping across) in I420, of its
// VideoConfig's size and at its frame rate, while started.
using System;

namespace VALMEBEX.LiveSwitch.AForge {

    public class CameraSource : VideoSource {

        // Y, U and V of the bars: white, yellow, cyan, green, magenta, red, blue, black.
        private static readonly byte[][] Bars = {
            new byte[] { 180, 128, 128 }, new byte[] { 162, 44, 142 }, new byte[] { 131, 156, 44 }, new byte[] { 112, 72, 58 },
            new byte[] { 84, 184, 198 }, new byte[] { 65, 100, 212 }, new byte[] { 35, 212, 114 }, new byte[] { 16, 128, 128 }
        };

        private FrameTimer _Timer;

        private long _Count;

        public CameraSource(VideoConfig config) : base(VideoFormat.I420) {
            Config = config;
            Input = new SourceInput("test-pattern", "Test Pattern");
            _Timer = new FrameTimer(config.FrameDuration, RaisePattern);
        }

        public VideoConfig Config { get; private set; }

        public override string Label {
            get { return "Camera Source (Test Pattern)"; }
        }

        public override Future<SourceInput[]> GetInputs() {
            var promise = new Promise<SourceInput[]>();
            promise.Resolve(new[] { new SourceInput("test-pattern", "Test Pattern") });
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

        // Every row is the same, so one row of each plane is made and copied down.
        private void RaisePattern() {
            int width = Config.Width, height = Config.Height, chromaWidth = (width + 1) / 2, chromaHeight = (height + 1) / 2;
            var data = new byte[width * height + 2 * chromaWidth * chromaHeight];
            var sweep = (int)(_Count * 4 % width);
            for (var x = 0; x < width; x++) {
                var bar = Bars[x * Bars.Length / width];
                var swept = x >= sweep && x < sweep + width / 32;
                data[x] = swept ? (byte)235 : bar[0];
                data[width * height + x / 2] = swept ? (byte)128 : bar[1];
                data[width * height + chromaWidth * chromaHeight + x / 2] = swept ? (byte)128 : bar[2];
            }
            for (var y = 1; y < height; y++) {
                Buffer.BlockCopy(data, 0, data, y * width, width);
            }
            for (var y = 1; y < chromaHeight; y++) {
                Buffer.BlockCopy(data, width * height, data, width * height + y * chromaWidth, chromaWidth);
                Buffer.BlockCopy(data, width * height + chromaWidth * chromaHeight, data, width * height + chromaWidth * chromaHeight + y * chromaWidth, chromaWidth);
            }
            var frame = new VideoFrame(new VideoBuffer(width, height, DataBuffer.Wrap(data), VideoFormat.I420));
            frame.Timestamp = (long)(_Count++ * Config.FrameDuration * 90);
            RaiseFrame(frame);
        }
    }
}
