namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// A video sink that shows its frames in a view control of type T.
    /// </summary>
    public abstract class ViewSink<T> : VideoSink {

        protected ViewSink(VideoFormat inputFormat) : base(inputFormat) {
        }

        public T View { get; protected set; }

        public LayoutScale ViewScale { get; set; }

        /// <summary>
        /// Shows the video flipped left to right, as a local camera preview is.
        /// </summary>
        public bool ViewMirror { get; set; }
    }
}
