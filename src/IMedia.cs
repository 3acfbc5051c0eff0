namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// Local or remote media: an audio and a video track, what passes on them, and their lifetime.
    /// </summary>
    public interface IMedia<TAudioTrack, TVideoTrack>
        where TAudioTrack : IAudioTrack
        where TVideoTrack : IVideoTrack {

        string Id { get; set; }

        event Action0 OnAudioDestroyed;

        event Action0 OnVideoDestroyed;

        /// <summary>
        /// The level (0 to 1, root mean square) of each audio frame that passes.
        /// </summary>
        event Action1<double> OnAudioLevel;

        /// <summary>
        /// The size of the video that passes, when it first passes and when it changes.
        /// </summary>
        event Action1<Size> OnVideoSize;

        double AudioVolume { get; set; }

        double AudioGain { get; set; }

        bool AudioMuted { get; set; }

        bool VideoMuted { get; set; }

        Size VideoSize { get; }

        /// <summary>
        /// A copy of the next video frame that passes.
        /// </summary>
        Future<VideoBuffer> GrabVideoFrame();

        void Destroy();

        TAudioTrack AudioTrack { get; }

        TAudioTrack[] AudioTracks { get; }

        TVideoTrack VideoTrack { get; }

        TVideoTrack[] VideoTracks { get; }
    }
}
