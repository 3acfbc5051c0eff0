using System;
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Captured media to send. Audio: source -> echo canceller (unless AEC is disabled) -> tap
    /// (gain, level) -> converter to the Opus config -> a branch of encoder tracks. Video: source
    /// -> tap (size, grabs) -> converter to I420 -> a branch of the view's track and the encoder
    /// tracks. A factory that gives null leaves that element, and so that codec, out.
    /// </summary>
    public abstract class RtcLocalMedia<TView> : RtcMedia<TView> {

        private AudioEncodingConfig[] _AudioEncodings;

        private VideoEncodingConfig[] _VideoEncodings;

        protected RtcLocalMedia(bool disableAudio, bool disableVideo, AecContext aecContext)
            : base(disableAudio, disableVideo, aecContext) {
        }

        protected abstract AudioSource CreateAudioSource(AudioConfig config);

        protected abstract VideoSource CreateVideoSource();

        protected abstract AudioEncoder CreateOpusEncoder(AudioConfig config);

        protected abstract VideoEncoder CreateVp8Encoder();

        protected abstract VideoEncoder CreateVp9Encoder();

        protected abstract VideoEncoder CreateH264Encoder();

        protected void Initialize() {
            AudioTrack audioTrack = null;
            VideoTrack videoTrack = null;
            if (!AudioDisabled) {
                var config = new Opus.Format().Config;
                audioTrack = new AudioTrack(CreateAudioSource(config));
                if (!AecDisabled) {
                    audioTrack.Next(AecContext.Processor);
                }
                audioTrack.Next(CreateAudioTap(audioTrack.OutputFormat.Config, () => AudioGain)).Next(new SoundConverter(config));
                var opus = CreateOpusEncoder(config);
                audioTrack.Next(opus == null ? new AudioTrack[0] : new[] { new AudioTrack(opus) });
            }
            if (!VideoDisabled) {
                videoTrack = new VideoTrack(CreateVideoSource()).Next(CreateVideoTap()).Next(CreateImageConverter(VideoFormat.I420));
                ViewSink = CreateViewSink();
                var tracks = new List<VideoTrack>();
                if (ViewSink != null) {
                    tracks.Add(new VideoTrack(CreateImageConverter(ViewSink.InputFormat)).Next(ViewSink));
                }
                foreach (var encoder in new[] { CreateVp8Encoder(), CreateVp9Encoder(), CreateH264Encoder() }) {
                    if (encoder != null) {
                        tracks.Add(new VideoTrack(encoder));
                    }
                }
                videoTrack.Next(tracks.ToArray());
            }
            SetTracks(audioTrack, videoTrack);
        }

        public LocalMediaState State { get; private set; }

        public event Action0 OnAudioStarted;

        public event Action0 OnAudioStopped;

        public event Action0 OnVideoStarted;

        public event Action0 OnVideoStopped;

        private AudioSource AudioSource {
            get { return AudioTrack == null ? null : AudioTrack.Source; }
        }

        private VideoSource VideoSource {
            get { return VideoTrack == null ? null : VideoTrack.Source; }
        }

        /// <summary>
        /// Starts the audio source, then the video source, raising each one's started event; the
        /// video encoders take the bitrate of the first video encoding. Started media resolves at
        /// once, destroyed media rejects.
        /// </summary>
        public Future<RtcLocalMedia<TView>> Start() {
            var promise = new Promise<RtcLocalMedia<TView>>();
            if (Ready(promise, LocalMediaState.Started)) {
                State = LocalMediaState.Starting;
                if (VideoTrack != null) {
                    foreach (var encoder in VideoTrack.FindElements<VideoEncoder>()) {
                        encoder.TargetBitrate = VideoEncoding.Bitrate;
                    }
                }
                Step(AudioSource == null ? null : AudioSource.Start(), OnAudioStarted, promise, () =>
                    Step(VideoSource == null ? null : VideoSource.Start(), OnVideoStarted, promise, () => {
                        State = LocalMediaState.Started;
                        promise.Resolve(this);
                    }));
            }
            return promise;
        }

        /// <summary>
        /// Stops the sources as Start started them. New or stopped media resolves at once,
        /// destroyed media rejects.
        /// </summary>
        public Future<RtcLocalMedia<TView>> Stop() {
            var promise = new Promise<RtcLocalMedia<TView>>();
            if (State == LocalMediaState.New) {
                promise.Resolve(this);
            } else if (Ready(promise, LocalMediaState.Stopped)) {
                State = LocalMediaState.Stopping;
                Step(AudioSource == null ? null : AudioSource.Stop(), OnAudioStopped, promise, () =>
                    Step(VideoSource == null ? null : VideoSource.Stop(), OnVideoStopped, promise, () => {
                        State = LocalMediaState.Stopped;
                        promise.Resolve(this);
                    }));
            }
            return promise;
        }

        // False, with the promise settled, when the media is destroyed or already in the state.
        private bool Ready(Promise<RtcLocalMedia<TView>> promise, LocalMediaState target) {
            if (State == LocalMediaState.Destroyed) {
                promise.Reject(new Exception("Local media is destroyed."));
            } else if (State == target) {
                promise.Resolve(this);
            }
            return !promise.IsResolved && !promise.IsRejected;
        }

        // Once the step (null: nothing to do) resolves, raises the event and goes on; if it
        // rejects, the media is stopped and the promise rejected.
        private void Step(Future<object> step, Action0 raised, Promise<RtcLocalMedia<TView>> promise, Action0 next) {
            if (step == null) {
                next();
                return;
            }
            step.Then(o => {
                Raise(raised);
                next();
            }, ex => {
                State = LocalMediaState.Stopped;
                promise.Reject(ex);
            });
        }

        public override void Destroy() {
            base.Destroy();
            State = LocalMediaState.Destroyed;
        }

        public Future<SourceInput[]> GetAudioSourceInputs() {
            return AudioTrack.GetSourceInputs();
        }

        public Future<SourceInput[]> GetVideoSourceInputs() {
            return VideoTrack.GetSourceInputs();
        }

        public SourceInput AudioSourceInput {
            get { return AudioTrack.SourceInput; }
            set { AudioTrack.SourceInput = value; }
        }

        public SourceInput VideoSourceInput {
            get { return VideoTrack.SourceInput; }
            set { VideoTrack.SourceInput = value; }
        }

        public Future<object> ChangeAudioSourceInput(SourceInput audioSourceInput) {
            return AudioTrack.ChangeSourceInput(audioSourceInput);
        }

        public Future<object> ChangeVideoSourceInput(SourceInput videoSourceInput) {
            return VideoTrack.ChangeSourceInput(videoSourceInput);
        }

        public bool AudioSimulcastDisabled { get; set; } = true;

        public int AudioSimulcastEncodingCount { get; set; } = 2;

        public int AudioSimulcastPreferredBitrate { get; set; } = 32;

        public bool VideoSimulcastDisabled { get; set; } = true;

        public int VideoSimulcastEncodingCount { get; set; } = 3;

        public int VideoSimulcastPreferredBitrate { get; set; } = 768;

        public double VideoSimulcastBitsPerPixel { get; set; } = 0.05;

        public VideoDegradationPreference VideoSimulcastDegradationPreference { get; set; }

        /// <summary>
        /// The encodings set, or else those the simulcast settings give: one when simulcast is
        /// disabled, else the encoding count, the first at the preferred bitrate and each next one
        /// at half the one before.
        /// </summary>
        public AudioEncodingConfig[] AudioEncodings {
            get {
                if (_AudioEncodings != null) {
                    return _AudioEncodings;
                }
                var encodings = new AudioEncodingConfig[AudioSimulcastDisabled ? 1 : AudioSimulcastEncodingCount];
                for (var i = 0; i < encodings.Length; i++) {
                    encodings[i] = new AudioEncodingConfig { Bitrate = AudioSimulcastPreferredBitrate >> i };
                }
                return encodings;
            }
            set { _AudioEncodings = value; }
        }

        /// <summary>
        /// The encodings set, or else those the simulcast settings give: one when simulcast is
        /// disabled, else the encoding count, the first at the preferred bitrate and full size,
        /// each next one at a quarter of the bitrate before, got as the degradation preference
        /// says: by halving the size, by dropping frames, or (balanced) half of each.
        /// </summary>
        public VideoEncodingConfig[] VideoEncodings {
            get {
                if (_VideoEncodings != null) {
                    return _VideoEncodings;
                }
                var preference = VideoSimulcastDegradationPreference;
                var scale = preference == VideoDegradationPreference.MaintainFramerate ? 0.5
                    : preference == VideoDegradationPreference.Balanced ? Math.Sqrt(0.5) : 1;
                var encodings = new VideoEncodingConfig[VideoSimulcastDisabled ? 1 : VideoSimulcastEncodingCount];
                for (var i = 0; i < encodings.Length; i++) {
                    encodings[i] = new VideoEncodingConfig { Bitrate = VideoSimulcastPreferredBitrate >> (2 * i), Scale = Math.Pow(scale, i) };
                }
                return encodings;
            }
            set { _VideoEncodings = value; }
        }

        public AudioEncodingConfig AudioEncoding {
            get { return Utility.FirstOrDefault(AudioEncodings); }
        }

        public VideoEncodingConfig VideoEncoding {
            get { return Utility.FirstOrDefault(VideoEncodings); }
        }
    }
}
