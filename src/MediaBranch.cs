/*
 * Groups several media tracks so that one chain can fan out into parallel paths, and exposes
 * combined state over them. Deactivated and Paused are true only when every non-disabled track
 * reports it. Disabled is true only when every track reports it. Each of these returns false when
 * there are no tracks to check. Muted, by contrast, is true when any track is muted. Destroy runs
 * once and destroys the non-persistent tracks. Track arrays are produced by the derived
 * ArrayFromTracks.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
    /// <summary>
    /// The generic parameters tie the branch to one family of element, frame, buffer and format
    /// types, so its tracks can only hold elements of that family.
    /// </summary>
    public abstract class MediaBranch<
        TIOutput, TIOutputCollection, TIInput, TIInputCollection, TIElement, TSource, TSink, TPipe, TTrack,
        TBranch, TFrame, TBuffer, TBufferCollection, TFormat>
        : Dynamic, IMediaElement
        where TIOutput : class, IMediaOutput<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat>, TIElement
        where TIOutputCollection : IMediaOutputCollection<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat, TIOutputCollection>
        where TIInput : class, IMediaInput<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat>, TIElement
        where TIInputCollection : IMediaInputCollection<TIOutput, TIInput, TFrame, TBuffer, TBufferCollection, TFormat, TIInputCollection>
        where TIElement : IMediaElement
        where TSource : MediaSource<TIOutput, TIInput, TIInputCollection, TSource, TFrame, TBuffer, TBufferCollection, TFormat>, TIOutput
        where TSink : MediaSink<TIOutput, TIOutputCollection, TIInput, TSink, TFrame, TBuffer, TBufferCollection, TFormat>, TIInput
        where TPipe : MediaPipe<TIOutput, TIOutputCollection, TIInput, TIInputCollection, TPipe, TFrame, TBuffer, TBufferCollection, TFormat>, TIOutput, TIInput
        where TTrack : MediaTrack<TIOutput, TIOutputCollection, TIInput, TIInputCollection, TIElement, TSource, TSink, TPipe, TTrack, TBranch, TFrame, TBuffer, TBufferCollection, TFormat>
        where TBranch : MediaBranch<TIOutput, TIOutputCollection, TIInput, TIInputCollection, TIElement, TSource, TSink, TPipe, TTrack, TBranch, TFrame, TBuffer, TBufferCollection, TFormat>, TIElement
        where TFrame : MediaFrame<TBuffer, TBufferCollection, TFormat, TFrame>
        where TBuffer : MediaBuffer<TFormat, TBuffer>
        where TBufferCollection : MediaBufferCollection<TBuffer, TBufferCollection, TFormat>
        where TFormat : MediaFormat<TFormat> {

        // Filled only by the constructor, which skips null entries; nothing in this class adds or
        // removes tracks afterwards.
        private List<TTrack> _Tracks = new List<TTrack>();

        // Generated once per instance; ExternalId is a separate value set by callers.
        private string _Id = Utility.GenerateId();

        public string Id {
            get { return _Id; }
        }

        public string ExternalId { get; set; }

        // Checks only active (non-disabled) tracks. For example, tracks [deactivated, disabled]
        // give true, because the disabled one is ignored; a branch with no active tracks gives
        // false.
        public bool Deactivated {
            get {
                var deactivated = false;
                var tracks = ActiveTracks;
                if (tracks != null && tracks.Length > 0) {
                    deactivated = true;
                    for (var i = 0; i < tracks.Length; i++) {
                        var track = tracks[i];
                        if (!track.Deactivated) {
                            deactivated = false;
                            break;
                        }
                    }
                }
                return deactivated;
            }
            // The setter also skips disabled tracks, so they keep their own Deactivated value.
            set {
                var tracks = ActiveTracks;
                if (tracks != null) {
                    for (var i = 0; i < tracks.Length; i++) {
                        var track = tracks[i];
                        track.Deactivated = value;
                    }
                }
            }
        }

        // Unlike Deactivated, this scans every track. It is true only when there is at least one
        // track and each one is disabled.
        public bool Disabled {
            get {
                var disabled = false;
                var tracks = Tracks;
                if (tracks != null && tracks.Length > 0) {
                    disabled = true;
                    for (var i = 0; i < tracks.Length; i++) {
                        var track = tracks[i];
                        if (!track.Disabled) {
                            disabled = false;
                            break;
                        }
                    }
                }
                return disabled;
            }
        }

        // Follows the same rule as Deactivated over active tracks: a single unpaused active track
        // makes this false.
        public bool Paused {
            get {
                var paused = false;
                var tracks = ActiveTracks;
                if (tracks != null && tracks.Length > 0) {
                    paused = true;
                    for (var i = 0; i < tracks.Length; i++) {
                        var track = tracks[i];
                        if (!track.Paused) {
                            paused = false;
                            break;
                        }
                    }
                }
                return paused;
            }
        }

        public bool Persistent { get; set; }

        public abstract string Label {
            get;
        }

        // The first entry of ActiveTracks, so it is the earliest track in constructor order that
        // is not disabled.
        public TTrack ActiveTrack {
            get {
                return Utility.FirstOrDefault(ActiveTracks);
            }
        }

        // Keeps the order of Tracks and filters by each track's Disabled state, which MediaTrack
        // reads from its first element.
        public TTrack[] ActiveTracks {
            get {
                var results = new List<TTrack>();
                var tracks = Tracks;
                var count = tracks.Length;
                for (var i = 0; i < count; i++) {
                    var track = tracks[i];
                    if (!track.Disabled) {
                        results.Add(track);
                    }
                }
                return ArrayFromTracks(results);
            }
        }

        // Returns the first track regardless of whether it is disabled, unlike ActiveTrack.
        public TTrack Track {
            get {
                var tracks = Tracks;
                if (tracks != null) {
                    if (tracks.Length > 0) {
                        return tracks[0];
                    }
                }
                return default(TTrack);
            }
        }

        public TTrack[] Tracks {
            get {
                return ArrayFromTracks(_Tracks);
            }
        }

        protected abstract TTrack[] ArrayFromTracks(List<TTrack> tracks);

        // A null array yields an empty branch, and null entries are dropped. For example, [a,
        // null, b] keeps the two tracks a and b, in that order.
        public MediaBranch(TTrack[] tracks) {
            if (tracks != null) {
                for (int i = 0; i < tracks.Length; i++) {
                    var track = tracks[i];
                    if (track != null) {
                        _Tracks.Add(track);
                    }
                }
            }
        }

        // Joins each track's pipeline JSON into a JSON array; an empty branch gives "[]". A track
        // with no elements contributes the literal null, as returned by MediaTrack.PipelineJson.
        public string PipelineJson {
            get {
                var contents = new List<string>();
                var tracks = Tracks;
                foreach (var track in tracks) {
                    contents.Add(track.PipelineJson);
                }
                return "[" + string.Join(", ", contents.ToArray()) + "]";
            }
        }

        public override string ToString() {
            return Label;
        }

        private bool _Destroyed = false;

        private object _DestroyLock = new object();

        // The lock guards only the flag. A second call returns false at once, and the single call
        // that set the flag destroys the tracks outside the lock.
        public virtual bool Destroy() {
            lock (_DestroyLock) {
                if (_Destroyed) {
                    return false;
                }
                _Destroyed = true;
            }
            var tracks = Tracks;
            for (var i = 0; i < tracks.Length; i++) {
                var track = tracks[i];
                // Persistent tracks are left intact when their branch is destroyed.
                if (!track.Persistent) {
                    track.Destroy();
                }
            }
            return true;
        }

        // True when any track is muted, the opposite of the every-track rule used by Paused and
        // Deactivated. Setting writes the value to every track, disabled ones included.
        public bool Muted {
            get {
                var tracks = Tracks;
                for (var i = 0; i < tracks.Length; i++) {
                    var track = tracks[i];
                    if (track.Muted) {
                        return true;
                    }
                }
                return false;
            }
            set {
                var tracks = Tracks;
                for (var i = 0; i < tracks.Length; i++) {
                    var track = tracks[i];
                    track.Muted = value;
                }
            }
        }
    }
}
