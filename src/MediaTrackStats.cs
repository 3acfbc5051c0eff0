/*
 * Holds the raw counters of one media track, with JSON conversion and a value comparison: state
 * flags, synchronization sources, RTP stream ids, bitrate bounds, frame size and rate, and frame
 * counts. Setters are internal, so outside the assembly values arrive only through FromJson.
 * SerializeProperties writes every serialized field each time, and DeserializeProperties reads the
 * same keys after the BaseStats base. IsEquivalent compares exactly those fields to tell whether
 * two snapshots carry the same data.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch
{
    /// <summary>
    /// IEquivalent&lt;MediaTrackStats&gt; is met by IsEquivalent, a field-by-field value check
    /// separate from reference equality.
    /// </summary>
    public class MediaTrackStats : BaseStats, IEquivalent<MediaTrackStats>
    {
        public bool Stopped { get; internal set; }

        public bool Detached { get; internal set; }

        public bool Muted { get; internal set; }

        /// <summary>
        /// First SSRC, or 0 when the array is null or empty, so 0 also stands for no source. The
        /// local copy keeps the check and the index on one array.
        /// </summary>
        public long SynchronizationSource
        {
            get
            {
                var synchronizationSources = SynchronizationSources;
                return synchronizationSources == null || synchronizationSources.Length == 0 ? 0 : synchronizationSources[0];
            }
        }

        public long[] SynchronizationSources { get; internal set; }

        /// <summary>
        /// First RTP stream id, or null when RtpStreamIds is null or empty.
        /// </summary>
        public string RtpStreamId
        {
            get
            {
                var rtpStreamIds = RtpStreamIds;
                return rtpStreamIds == null || rtpStreamIds.Length == 0 ? null : rtpStreamIds[0];
            }
        }

        /// <summary>
        /// RtpStreamIds and RepairedRtpStreamIds have no JSON keys and are not compared by
        /// IsEquivalent, so after FromJson they stay null.
        /// </summary>
        public string[] RtpStreamIds { get; internal set; }

        /// <summary>
        /// First repaired RTP stream id, or null when none is listed.
        /// </summary>
        public string RepairedRtpStreamId
        {
            get
            {
                var repairedRtpStreamIds = RepairedRtpStreamIds;
                return repairedRtpStreamIds == null || repairedRtpStreamIds.Length == 0 ? null : repairedRtpStreamIds[0];
            }
        }

        public string[] RepairedRtpStreamIds { get; internal set; }

        public int MaxBitrate { get; internal set; }

        public int MinBitrate { get; internal set; }

        public int Bitrate { get; internal set; }

        public int FrameWidth { get; internal set; }

        public int FrameHeight { get; internal set; }

        public double FrameRate { get; internal set; }

        /// <summary>
        /// The sent, received, encoded and decoded frame counts are all written and compared,
        /// whatever direction the track has.
        /// </summary>
        public long FramesSent { get; internal set; }

        public long FramesReceived { get; internal set; }

        public long FramesDropped { get; internal set; }

        public long FramesCorrupted { get; internal set; }

        public long FramesDecoded { get; internal set; }

        public long FramesEncoded { get; internal set; }

        public string ToJson()
        {
            return ToJson(this);
        }

        public static string ToJson(MediaTrackStats mediaTrack)
        {
            return JsonSerializer.SerializeObject(mediaTrack, (obj, jsonObject) => obj.SerializeProperties(jsonObject));
        }

        public static MediaTrackStats FromJson(string mediaTrackJson)
        {
            return JsonSerializer.DeserializeObject(mediaTrackJson, () => new MediaTrackStats(), (obj, key, valueJson) => obj.DeserializeProperties(key, valueJson));
        }

        public static string ToJsonArray(MediaTrackStats[] mediaTracks)
        {
            return JsonSerializer.SerializeObjectArray(mediaTracks, info => ToJson(info));
        }

        public static MediaTrackStats[] FromJsonArray(string mediaTracksJson)
        {
            var mediaTracks = JsonSerializer.DeserializeObjectArray(mediaTracksJson, stats => FromJson(stats));
            return mediaTracks == null ? null : mediaTracks.ToArray();
        }

        /// <summary>
        /// All sixteen fields are written unconditionally, zeros and false included, after the base
        /// keys; the synchronization sources go under the key ssrcs.
        /// </summary>
        protected override void SerializeProperties(Dictionary<string, string> jsonObject)
        {
            base.SerializeProperties(jsonObject);

            jsonObject["stopped"] = JsonSerializer.SerializeBoolean(Stopped);
            jsonObject["detached"] = JsonSerializer.SerializeBoolean(Detached);
            jsonObject["muted"] = JsonSerializer.SerializeBoolean(Muted);
            jsonObject["ssrcs"] = JsonSerializer.SerializeLongArray(SynchronizationSources);
            jsonObject["minBitrate"] = JsonSerializer.SerializeInteger(MinBitrate);
            jsonObject["maxBitrate"] = JsonSerializer.SerializeInteger(MaxBitrate);
            jsonObject["bitrate"] = JsonSerializer.SerializeInteger(Bitrate);
            jsonObject["frameWidth"] = JsonSerializer.SerializeInteger(FrameWidth);
            jsonObject["frameHeight"] = JsonSerializer.SerializeInteger(FrameHeight);
            jsonObject["frameRate"] = JsonSerializer.SerializeDouble(FrameRate);
            jsonObject["framesSent"] = JsonSerializer.SerializeLong(FramesSent);
            jsonObject["framesReceived"] = JsonSerializer.SerializeLong(FramesReceived);
            jsonObject["framesDecoded"] = JsonSerializer.SerializeLong(FramesDecoded);
            jsonObject["framesDropped"] = JsonSerializer.SerializeLong(FramesDropped);
            jsonObject["framesCorrupted"] = JsonSerializer.SerializeLong(FramesCorrupted);
            jsonObject["framesEncoded"] = JsonSerializer.SerializeLong(FramesEncoded);
        }

        /// <summary>
        /// Keys not listed leave this class unchanged. The scalar cases unwrap with .Value, so each
        /// of those keys needs a value.
        /// </summary>
        protected override void DeserializeProperties(string key, string valueJson)
        {
            base.DeserializeProperties(key, valueJson);

            switch (key)
            {
                case "stopped":
                    Stopped = JsonSerializer.DeserializeBoolean(valueJson).Value;
                    break;

                case "detached":
                    Detached = JsonSerializer.DeserializeBoolean(valueJson).Value;
                    break;

                case "muted":
                    Muted = JsonSerializer.DeserializeBoolean(valueJson).Value;
                    break;

                case "ssrcs":
                    SynchronizationSources = JsonSerializer.DeserializeLongArray(valueJson);
                    break;

                case "minBitrate":
                    MinBitrate = JsonSerializer.DeserializeInteger(valueJson).Value;
                    break;

                case "maxBitrate":
                    MaxBitrate = JsonSerializer.DeserializeInteger(valueJson).Value;
                    break;

                case "bitrate":
                    Bitrate = JsonSerializer.DeserializeInteger(valueJson).Value;
                    break;

                case "frameWidth":
                    FrameWidth = JsonSerializer.DeserializeInteger(valueJson).Value;
                    break;

                case "frameHeight":
                    FrameHeight = JsonSerializer.DeserializeInteger(valueJson).Value;
                    break;

                case "frameRate":
                    FrameRate = JsonSerializer.DeserializeDouble(valueJson).Value;
                    break;

                case "framesSent":
                    FramesSent = JsonSerializer.DeserializeLong(valueJson).Value;
                    break;

                case "framesReceived":
                    FramesReceived = JsonSerializer.DeserializeLong(valueJson).Value;
                    break;

                case "framesDecoded":
                    FramesDecoded = JsonSerializer.DeserializeLong(valueJson).Value;
                    break;

                case "framesDropped":
                    FramesDropped = JsonSerializer.DeserializeLong(valueJson).Value;
                    break;

                case "framesCorrupted":
                    FramesCorrupted = JsonSerializer.DeserializeLong(valueJson).Value;
                    break;

                case "framesEncoded":
                    FramesEncoded = JsonSerializer.DeserializeLong(valueJson).Value;
                    break;
            }
        }

        /// <summary>
        /// Returns false for null; otherwise compares the same sixteen fields that are serialized,
        /// without consulting BaseStats fields such as the Id. Scalars use ==, so FrameRate must
        /// match exactly and a NaN rate never matches. SynchronizationSources is compared element
        /// by element through StructuralEqualityComparer. Two separate arrays {1, 2} and {1, 2} are
        /// equivalent, two nulls are equivalent, and null against {1} is not.
        /// </summary>
        public bool IsEquivalent(MediaTrackStats instance)
        {
            if (instance == null)
            {
                return false;
            }

            return
                instance.Stopped == Stopped &&
                instance.Detached == Detached &&
                instance.Muted == Muted &&
                System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(instance.SynchronizationSources, SynchronizationSources) &&
                instance.MinBitrate == MinBitrate &&
                instance.MaxBitrate == MaxBitrate &&
                instance.Bitrate == Bitrate &&
                instance.FrameWidth == FrameWidth &&
                instance.FrameHeight == FrameHeight &&
                instance.FrameRate == FrameRate &&
                instance.FramesSent == FramesSent &&
                instance.FramesReceived == FramesReceived &&
                instance.FramesDecoded == FramesDecoded &&
                instance.FramesDropped == FramesDropped &&
                instance.FramesCorrupted == FramesCorrupted &&
                instance.FramesEncoded == FramesEncoded;
        }
    }
}
