/*
 * Carries the raw statistics of one media stream and converts them to and from JSON: direction,
 * maximum send and receive bitrates, and sender and receiver stats arrays. Its setters are
 * internal, so outside the assembly values arrive only through FromJson, which feeds each key to
 * DeserializeProperties after the StreamStats base handles it. Unlike MediaStreamInfo, direction
 * and both bitrates are written on every serialization, and only the two arrays are omitted when
 * null.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch
{
    public class MediaStreamStats : StreamStats
    {
        public StreamDirection Direction { get; internal set; }

        public int MaxSendBitrate { get; internal set; }

        public int MaxReceiveBitrate { get; internal set; }

        /// <summary>
        /// First sender, or null when Senders is null or empty. The array is read once into a local
        /// so both checks and the index see the same array.
        /// </summary>
        public MediaSenderStats Sender
        {
            get
            {
                var senders = Senders;
                return senders == null || senders.Length == 0 ? null : senders[0];
            }
        }

        public MediaSenderStats[] Senders { get; internal set; }

        /// <summary>
        /// Same first-or-null rule as Sender, applied to Receivers.
        /// </summary>
        public MediaReceiverStats Receiver
        {
            get
            {
                var receivers = Receivers;
                return receivers == null || receivers.Length == 0 ? null : receivers[0];
            }
        }

        public MediaReceiverStats[] Receivers { get; internal set; }

        public string ToJson()
        {
            return ToJson(this);
        }

        public static string ToJson(MediaStreamStats mediaStream)
        {
            return JsonSerializer.SerializeObject(mediaStream, (obj, jsonObject) => obj.SerializeProperties(jsonObject));
        }

        public static MediaStreamStats FromJson(string mediaStreamJson)
        {
            return JsonSerializer.DeserializeObject(mediaStreamJson, () => new MediaStreamStats(), (obj, key, valueJson) => obj.DeserializeProperties(key, valueJson));
        }

        public static string ToJsonArray(MediaStreamStats[] mediaStreams)
        {
            return JsonSerializer.SerializeObjectArray(mediaStreams, stream => ToJson(stream));
        }

        /// <summary>
        /// Null from the array deserializer stays null; otherwise the items are copied into an
        /// array.
        /// </summary>
        public static MediaStreamStats[] FromJsonArray(string mediaStreamsJson)
        {
            var mediaStreams = JsonSerializer.DeserializeObjectArray(mediaStreamsJson, stream => FromJson(stream));
            return mediaStreams == null ? null : mediaStreams.ToArray();
        }

        protected override void SerializeProperties(Dictionary<string, string> jsonObject)
        {
            base.SerializeProperties(jsonObject);

            // Direction is held as a StreamDirection value but written as the string from
            // StreamDirectionHelper.DirectionToString; DeserializeProperties maps it back with
            // DirectionFromString.
            jsonObject["direction"] = JsonSerializer.SerializeString(StreamDirectionHelper.DirectionToString(Direction));
            jsonObject["maxSendBitrate"] = JsonSerializer.SerializeInteger(MaxSendBitrate);
            jsonObject["maxReceiveBitrate"] = JsonSerializer.SerializeInteger(MaxReceiveBitrate);

            if (Senders != null)
            {
                jsonObject["senders"] = MediaSenderStats.ToJsonArray(Senders);
            }

            if (Receivers != null)
            {
                jsonObject["receivers"] = MediaReceiverStats.ToJsonArray(Receivers);
            }
        }

        /// <summary>
        /// Keys not listed leave this class unchanged, and a missing maxSendBitrate or
        /// maxReceiveBitrate stays at 0.
        /// </summary>
        protected override void DeserializeProperties(string key, string valueJson)
        {
            base.DeserializeProperties(key, valueJson);

            switch (key)
            {
                case "direction":
                    Direction = StreamDirectionHelper.DirectionFromString(JsonSerializer.DeserializeString(valueJson));
                    break;

                case "maxSendBitrate":
                    MaxSendBitrate = JsonSerializer.DeserializeInteger(valueJson).Value;
                    break;

                case "maxReceiveBitrate":
                    MaxReceiveBitrate = JsonSerializer.DeserializeInteger(valueJson).Value;
                    break;

                case "senders":
                    Senders = MediaSenderStats.FromJsonArray(valueJson);
                    break;

                case "receivers":
                    Receivers = MediaReceiverStats.FromJsonArray(valueJson);
                    break;
            }
        }
    }
}
