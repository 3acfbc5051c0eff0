namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// A video codec or pixel layout, at the 90 kHz video clock. The RGB forms are named by their
    /// byte order, one letter a byte per pixel (BGRA is blue, green, red, alpha).
    /// </summary>
    public class VideoFormat : MediaFormat<VideoFormat> {

        public static readonly VideoFormat I420 = new VideoFormat("I420");

        public static readonly VideoFormat Rgb = new VideoFormat("RGB");

        public static readonly VideoFormat Bgr = new VideoFormat("BGR");

        public static readonly VideoFormat Rgba = new VideoFormat("RGBA");

        public static readonly VideoFormat Bgra = new VideoFormat("BGRA");

        public static readonly VideoFormat Argb = new VideoFormat("ARGB");

        public static readonly VideoFormat Vp8 = new VideoFormat("VP8");

        public VideoFormat(string name) : base(name, 90000) {
        }

        internal bool IsI420 {
            get { return IsEquivalent(I420); }
        }

        internal bool IsRgb {
            get { return Name.Length >= 3 && Name.ToUpperInvariant().Trim('R', 'G', 'B', 'A').Length == 0; }
        }

        /// <summary>
        /// Bytes a pixel of an RGB form takes.
        /// </summary>
        internal int BytesPerPixel {
            get { return Name.Length; }
        }

        /// <summary>
        /// Where the given letter (R, G, B or A) sits in a pixel of an RGB form; -1 when it has none.
        /// </summary>
        internal int OffsetOf(char letter) {
            return Name.ToUpperInvariant().IndexOf(letter);
        }
    }
}
