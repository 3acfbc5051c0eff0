/*
 * Keeps a video track's elements in a list and supplies the video types and the type checks that
 * the generic MediaTrack base is built on.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// A chain of video elements.
    /// </summary>
    public class VideoTrack
        : MediaTrack<IVideoOutput, VideoOutputCollection, IVideoInput, VideoInputCollection, IVideoElement, VideoSource, VideoSink, VideoPipe, VideoTrack, VideoBranch, VideoFrame, VideoBuffer, VideoBufferCollection, VideoFormat>, IVideoTrack {

        /// <summary>
        /// Kept in the order elements were added; AddElement only appends.
        /// </summary>
        private List<IVideoElement> _Elements = new List<IVideoElement>();

        // An input goes in through Next, so a stream is refused here too.
        public VideoTrack(IVideoElement element) {
            // Anything that is not an input, such as a source, is added directly as the first
            // element.
            if (element is IVideoInput) {
                Next((IVideoInput)element);
            } else {
                AddElement(element);
            }
        }

        public override string Label {
            get { return "Video Track"; }
        }

        public override IVideoElement[] Elements {
            // A copy, so callers cannot change the track's own list.
            get { return _Elements.ToArray(); }
        }

        protected override void AddElement(IVideoElement element) {
            _Elements.Add(element);
        }

        /// <summary>
        /// Each check is by runtime type, and one element can match several: a VideoPipe is both an
        /// input and an output.
        /// </summary>
        protected override bool IsBranch(IVideoElement element) {
            return element is VideoBranch;
        }

        protected override bool IsSource(IVideoElement element) {
            return element is VideoSource;
        }

        protected override bool IsPipe(IVideoElement element) {
            return element is VideoPipe;
        }

        protected override bool IsSink(IVideoElement element) {
            return element is VideoSink;
        }

        /// <summary>
        /// Streams are recognised by the IStream interface, which VideoStream's inner element
        /// implements.
        /// </summary>
        protected override bool IsStream(IVideoElement element) {
            return element is IStream;
        }

        protected override bool IsInput(IVideoElement element) {
            return element is IVideoInput;
        }

        protected override bool IsOutput(IVideoElement element) {
            return element is IVideoOutput;
        }

        /// <summary>
        /// These turn the base's lists into arrays of the concrete video types.
        /// </summary>
        protected override IVideoOutput[] ArrayFromOutputs(List<IVideoOutput> outputs) {
            return outputs.ToArray();
        }

        protected override VideoSink[] ArrayFromSinks(List<VideoSink> sinks) {
            return sinks.ToArray();
        }

        protected override IVideoInput[] ArrayFromInputs(List<IVideoInput> inputs) {
            return inputs.ToArray();
        }

        /// <summary>
        /// Wraps the given tracks in a new VideoBranch.
        /// </summary>
        protected override VideoBranch BranchFromTracks(VideoTrack[] tracks) {
            return new VideoBranch(tracks);
        }
    }
}
