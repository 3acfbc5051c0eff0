using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Video tracks side by side at the end of a video track.
    /// </summary>
    public class VideoBranch
        : MediaBranch<IVideoOutput, VideoOutputCollection, IVideoInput, VideoInputCollection, IVideoElement, VideoSource, VideoSink, VideoPipe, VideoTrack, VideoBranch, VideoFrame, VideoBuffer, VideoBufferCollection, VideoFormat>, IVideoElement {

        public VideoBranch(VideoTrack[] tracks) : base(tracks) {
        }

        public override string Label {
            get { return "Video Branch"; }
        }

        protected override VideoTrack[] ArrayFromTracks(List<VideoTrack> tracks) {
            return tracks.ToArray();
        }
    }
}
