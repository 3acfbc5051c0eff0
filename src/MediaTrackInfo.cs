/*
 * Summarizes one media track as nullable stopped, detached and muted flags plus a
 * MediaTrackReport, built from current and previous MediaTrackStats and convertible to and from
 * JSON. The two-argument constructor fills it from stats. The parameterless one is what FromJson
 * uses before DeserializeProperties applies each key. Null flags are left out of the JSON, so a
 * null flag comes back as null after a round trip.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch
{
    public class MediaTrackInfo : Info
    {
        public bool? Stopped { get; set; }

        public bool? Detached { get; set; }

        public bool? Muted { get; set; }

        /// <summary>
        /// Null when built by FromJson from JSON without a report key; the stats constructor always
        /// sets it.
        /// </summary>
        public MediaTrackReport Report { get; set; }

        public string ToJson()
        {
            return ToJson(this);
        }

        public MediaTrackInfo()
        {
        }

        /// <summary>
        /// stats must be non-null. With no previous sample each flag is copied from stats;
        /// otherwise Info.ProcessBoolean combines the current and previous values. The report
        /// always receives both snapshots, including a null lastStats.
        /// </summary>
        public MediaTrackInfo(MediaTrackStats stats, MediaTrackStats lastStats)
        {
            Id = stats.Id;
            Detached = lastStats == null ? stats.Detached : ProcessBoolean(stats.Detached, lastStats.Detached);
            Muted = lastStats == null ? stats.Muted : ProcessBoolean(stats.Muted, lastStats.Muted);
            Stopped = lastStats == null ? stats.Stopped : ProcessBoolean(stats.Stopped, lastStats.Stopped);
            Report = new MediaTrackReport(stats, lastStats);
        }

        public static string ToJson(MediaTrackInfo mediaTrackInfo)
        {
            return JsonSerializer.SerializeObject(mediaTrackInfo, (info, dict) => info.SerializeProperties(dict));
        }

        public static MediaTrackInfo FromJson(string mediaTrackInfoJson)
        {
            return JsonSerializer.DeserializeObject(mediaTrackInfoJson, () => new MediaTrackInfo(), (info, key, value) => info.DeserializeProperties(key, value));
        }

        public static string ToJsonArray(MediaTrackInfo[] mediaTrackInfos)
        {
            return JsonSerializer.SerializeObjectArray(mediaTrackInfos, info => ToJson(info));
        }

        public static MediaTrackInfo[] FromJsonArray(string mediaTrackInfosJson)
        {
            var mediaTrackInfos = JsonSerializer.DeserializeObjectArray(mediaTrackInfosJson, info => FromJson(info));
            return mediaTrackInfos == null ? null : mediaTrackInfos.ToArray();
        }

        /// <summary>
        /// Only non-null flags and a non-null report are written, after the base keys.
        /// </summary>
        protected override void SerializeProperties(Dictionary<string, string> jsonObject)
        {
            base.SerializeProperties(jsonObject);

            if (Stopped != null)
            {
                jsonObject["stopped"] = JsonSerializer.SerializeBoolean(Stopped);
            }

            if (Detached != null)
            {
                jsonObject["detached"] = JsonSerializer.SerializeBoolean(Detached);
            }

            if (Muted != null)
            {
                jsonObject["muted"] = JsonSerializer.SerializeBoolean(Muted);
            }

            if (Report != null)
            {
                jsonObject["report"] = Report.ToJson();
            }
        }

        /// <summary>
        /// A present flag key always ends up non-null, since .Value unwraps the result before it is
        /// assigned to the bool? property.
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

                case "report":
                    Report = MediaTrackReport.FromJson(valueJson);
                    break;
            }
        }
    }
}
