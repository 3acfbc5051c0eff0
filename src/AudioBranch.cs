using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Audio tracks side by side at the end of an audio track.
    /// </summary>
    public class AudioBranch
        : MediaBranch<IAudioOutput, AudioOutputCollection, IAudioInput, AudioInputCollection, IAudioElement, AudioSource, AudioSink, AudioPipe, AudioTrack, AudioBranch, AudioFrame, AudioBuffer, AudioBufferCollection, AudioFormat>, IAudioElement {

        public AudioBranch(AudioTrack[] tracks) : base(tracks) {
        }

        public override string Label {
            get { return "Audio Branch"; }
        }

        protected override AudioTrack[] ArrayFromTracks(List<AudioTrack> tracks) {
            return tracks.ToArray();
        }
    }
}
