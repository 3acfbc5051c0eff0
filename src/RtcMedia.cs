namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// What local and remote media share: an audio and a video track built by Initialize in the
    /// subclass, each with a tap where the level and size of what passes are read, and a view
    /// sink of type TView for the video.
    /// </summary>
    public abstract class RtcMedia<TView> : Dynamic, IMedia<AudioTrack, VideoTrack> {

        private VideoTap _VideoTap;

        protected RtcMedia(bool disableAudio, bool disableVideo, AecContext aecContext) {
            AudioDisabled = disableAudio;
            VideoDisabled = disableVideo;
            AecContext = aecContext;
        }

        public string Id { get; set; } = Utility.GenerateId();

        protected bool AudioDisabled { get; private set; }

        protected bool VideoDisabled { get; private set; }

        protected AecContext AecContext { get; private set; }

        public bool AecDisabled {
            get { return AecContext == null; }
        }

        public ViewSink<TView> ViewSink { get; protected set; }

        protected abstract ViewSink<TView> CreateViewSink();

        protected abstract VideoPipe CreateImageConverter(VideoFormat outputFormat);

        protected abstract AudioSink CreateAudioRecorder(AudioFormat inputFormat);

        protected abstract VideoSink CreateVideoRecorder(VideoFormat inputFormat);

        public event Action0 OnAudioDestroyed;

        public event Action0 OnVideoDestroyed;

        public event Action1<double> OnAudioLevel;

        public event Action1<Size> OnVideoSize;

        public double AudioVolume { get; set; } = 1;

        public double AudioGain { get; set; } = 1;

        public AudioTrack AudioTrack { get; private set; }

        public VideoTrack VideoTrack { get; private set; }

        public AudioTrack[] AudioTracks {
            get { return AudioTrack == null ? new AudioTrack[0] : new[] { AudioTrack }; }
        }

        public VideoTrack[] VideoTracks {
            get { return VideoTrack == null ? new VideoTrack[0] : new[] { VideoTrack }; }
        }

        public bool AudioMuted {
            get { return AudioTrack != null && AudioTrack.Muted; }
            set {
                // A shared (persistent) element, such as the echo canceller's output mixer, stays
                // as it is: it carries other media too.
                if (AudioTrack != null) {
                    foreach (var element in AudioTrack.FindElements(e => !e.Persistent)) {
                        element.Muted = value;
                    }
                }
            }
        }

        public bool VideoMuted {
            get { return VideoTrack != null && VideoTrack.Muted; }
            set {
                if (VideoTrack != null) {
                    VideoTrack.Muted = value;
                }
            }
        }

        /// <summary>
        /// The size of the last frame that passed; 0x0 before one has.
        /// </summary>
        public Size VideoSize {
            get { return _VideoTap == null || _VideoTap.Size == null ? new Size(0, 0) : _VideoTap.Size; }
        }

        public Future<VideoBuffer> GrabVideoFrame() {
            if (_VideoTap == null) {
                var promise = new Promise<VideoBuffer>();
                promise.Reject(new System.Exception("Media has no video."));
                return promise;
            }
            return _VideoTap.Grab();
        }

        // The tap of the given config, scaling by the given factor and raising OnAudioLevel.
        internal AudioTap CreateAudioTap(AudioConfig config, Function0<double> factor) {
            return new AudioTap(config, factor, level => {
                var handler = OnAudioLevel;
                if (handler != null) {
                    handler(level);
                }
            });
        }

        internal VideoTap CreateVideoTap() {
            return _VideoTap = new VideoTap(size => {
                var handler = OnVideoSize;
                if (handler != null) {
                    handler(size);
                }
            });
        }

        protected void SetTracks(AudioTrack audioTrack, VideoTrack videoTrack) {
            AudioTrack = audioTrack;
            VideoTrack = videoTrack;
            if (audioTrack != null) {
                audioTrack.OnDestroyed += () => Raise(OnAudioDestroyed);
            }
            if (videoTrack != null) {
                videoTrack.OnDestroyed += () => Raise(OnVideoDestroyed);
            }
        }

        protected static void Raise(Action0 handler) {
            if (handler != null) {
                handler();
            }
        }

        public virtual void Destroy() {
            if (AudioTrack != null) {
                AudioTrack.Destroy();
            }
            if (VideoTrack != null) {
                VideoTrack.Destroy();
            }
        }
    }
}
