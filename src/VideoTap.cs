using System;
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Passes video on as it is, noting the size of each frame (reported when it changes) and
    /// handing a copy of the next frame to each pending grab.
    /// </summary>
    internal class VideoTap : VideoPipe {

        private List<Promise<VideoBuffer>> _Grabs = new List<Promise<VideoBuffer>>();

        private Action1<Size> _OnSize;

        public VideoTap(Action1<Size> onSize) : base(null, null) {
            _OnSize = onSize;
        }

        public override string Label {
            get { return "Video Tap"; }
        }

        public Size Size { get; private set; }

        public Future<VideoBuffer> Grab() {
            var promise = new Promise<VideoBuffer>();
            lock (_Grabs) {
                _Grabs.Add(promise);
            }
            return promise;
        }

        protected override void DoProcessFrame(VideoFrame frame, VideoBuffer inputBuffer) {
            if (Size == null || Size.Width != inputBuffer.Width || Size.Height != inputBuffer.Height) {
                Size = new Size(inputBuffer.Width, inputBuffer.Height);
                _OnSize(Size);
            }
            Promise<VideoBuffer>[] grabs;
            lock (_Grabs) {
                grabs = _Grabs.ToArray();
                _Grabs.Clear();
            }
            if (grabs.Length > 0) {
                // The frame's data may go back to a pool once it has passed, so grabs get a copy.
                var copy = new VideoBuffer(inputBuffer.Width, inputBuffer.Height,
                    Array.ConvertAll(inputBuffer.DataBuffers, data => DataBuffer.Wrap(data.ToArray())), inputBuffer.Strides, inputBuffer.Format);
                foreach (var grab in grabs) {
                    grab.Resolve(copy);
                }
            }
            RaiseFrame(frame);
        }
    }
}
