// Stands in for the libyuv-based colour converter: converts between I420 and the RGB forms in C#
// (VideoBuffer.Convert does the arithmetic), with no native library.
namespace VALMEBEX.LiveSwitch.Yuv {

    /// <summary>
    /// Converts each frame's newest buffer, whatever its format, to the output format.
    /// </summary>
    public class ImageConverter : VideoPipe {

        public ImageConverter(VideoFormat outputFormat) : base(null, outputFormat) {
        }

        public override string Label {
            get { return "Yuv Image Converter (" + OutputFormat.Name + ")"; }
        }

        protected override void DoProcessFrame(VideoFrame frame, VideoBuffer inputBuffer) {
            frame.AddBuffer(inputBuffer.Convert(OutputFormat));
            RaiseFrame(frame);
        }
    }
}
