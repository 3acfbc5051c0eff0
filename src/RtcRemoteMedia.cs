/*
 * Builds the playback pipelines for received media, and the codecs on offer are the ones whose
 * decoder factories return an element. Initialize puts every decoder track into one branch, so
 * whichever codec arrives flows through the same converter, tap and sink. With AEC on, the audio
 * ends in the shared output mixer sink instead of a sink of its own. The sink-output members
 * forward to the tracks that Initialize builds.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Received media to play. Audio: a branch of one decoder track per codec -> converter to
    /// the sink's config -> tap (volume, level) -> the sink, or the echo canceller's output sink
    /// when AEC is on. Video: a branch of one decoder track per codec -> tap (size, grabs) ->
    /// converter to the view sink's format -> view sink. A factory that gives null leaves that
    /// element, and so that codec, out.
    /// </summary>
    public abstract class RtcRemoteMedia<TView> : RtcMedia<TView> {

        protected RtcRemoteMedia(bool disableAudio, bool disableVideo, AecContext aecContext)
            : base(disableAudio, disableVideo, aecContext) {
        }

        protected abstract AudioSink CreateAudioSink(AudioConfig config);

        protected abstract AudioDecoder CreateOpusDecoder(AudioConfig config);

        protected abstract AudioDecoder CreatePcmuDecoder(AudioConfig config);

        protected abstract AudioDecoder CreatePcmaDecoder(AudioConfig config);

        protected abstract VideoDecoder CreateVp8Decoder();

        protected abstract VideoDecoder CreateVp9Decoder();

        protected abstract VideoDecoder CreateH264Decoder();

        protected void Initialize() {
            AudioTrack audioTrack = null;
            VideoTrack videoTrack = null;
            if (!AudioDisabled) {
                // Opus decodes at the default Opus config of 48 kHz and two channels, while PCMU
                // and PCMA decode at 8 kHz mono.
                var opus = new Opus.Format().Config;
                var g711 = new AudioConfig(8000, 1);
                var decoders = new List<AudioTrack>();
                foreach (var decoder in new[] { CreateOpusDecoder(opus), CreatePcmuDecoder(g711), CreatePcmaDecoder(g711) }) {
                    if (decoder != null) {
                        decoders.Add(new AudioTrack(decoder));
                    }
                }
                var sink = AecDisabled ? CreateAudioSink(opus) : AecContext.OutputMixerSink;
                // The converter and the tap take the sink's config, so each decoder's output is
                // converted to it; for example, 8 kHz mono PCMU is converted for a 48 kHz stereo
                // sink.
                var config = sink.InputFormat.Config;
                // The tap's scaling factor is AudioVolume, where local media uses AudioGain.
                audioTrack = new AudioTrack(new AudioBranch(decoders.ToArray())).Next(new SoundConverter(config))
                    .Next(CreateAudioTap(config, () => AudioVolume)).Next(sink);
            }
            if (!VideoDisabled) {
                var decoders = new List<VideoTrack>();
                foreach (var decoder in new[] { CreateVp8Decoder(), CreateVp9Decoder(), CreateH264Decoder() }) {
                    if (decoder != null) {
                        decoders.Add(new VideoTrack(decoder));
                    }
                }
                ViewSink = CreateViewSink();
                // The tap comes before any view converter, so sizes and grabbed frames are the
                // decoded ones, and the tap stays in the track even when there is no view sink.
                videoTrack = new VideoTrack(new VideoBranch(decoders.ToArray())).Next(CreateVideoTap());
                if (ViewSink != null) {
                    videoTrack.Next(CreateImageConverter(ViewSink.InputFormat)).Next(ViewSink);
                }
            }
            SetTracks(audioTrack, videoTrack);
        }

        /// <summary>
        /// Forwards to the audio track, so it needs audio enabled and Initialize already called;
        /// the other sink-output members work the same way for their own track.
        /// </summary>
        public Future<SinkOutput[]> GetAudioSinkOutputs() {
            return AudioTrack.GetSinkOutputs();
        }

        public Future<SinkOutput[]> GetVideoSinkOutputs() {
            return VideoTrack.GetSinkOutputs();
        }

        public SinkOutput AudioSinkOutput {
            get { return AudioTrack.SinkOutput; }
            set { AudioTrack.SinkOutput = value; }
        }

        public SinkOutput VideoSinkOutput {
            get { return VideoTrack.SinkOutput; }
            set { VideoTrack.SinkOutput = value; }
        }

        public Future<object> ChangeAudioSinkOutput(SinkOutput audioSinkOutput) {
            return AudioTrack.ChangeSinkOutput(audioSinkOutput);
        }

        public Future<object> ChangeVideoSinkOutput(SinkOutput videoSinkOutput) {
            return VideoTrack.ChangeSinkOutput(videoSinkOutput);
        }
    }
}
