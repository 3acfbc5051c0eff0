/*
 * Holds a summary of one media stream and converts it to and from JSON: mute and disable flags,
 * formats, encodings, bandwidths, frame limits, transport ids and per-sender and per-receiver
 * infos. PopulateInfos fills it from a current MediaStreamStats snapshot and an optional previous
 * one, pairing each current sender or receiver with the earlier entry of the same Id before
 * building the child infos. SerializeProperties writes each field only when it differs from its
 * default. DeserializeProperties reads the same keys back, so absent keys leave defaults in place.
 * Both call the StreamInfo base version first.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch
{
    public class MediaStreamInfo : StreamInfo
    {
        public bool SendMuted { get; set; }

        public bool SendDisabled { get; set; }

        public bool ReceiveDisabled { get; set; }

        public FormatInfo[] SendFormats { get; set; }

        public FormatInfo[] ReceiveFormats { get; set; }

        public EncodingInfo[] SendEncodings { get; set; }

        public EncodingInfo[] ReceiveEncodings { get; set; }

        /// <summary>
        /// Direction is neither stored nor serialized. The getter starts from "inactive" and passes
        /// it through StreamDirectionHelper.SetSendDisabled and then SetReceiveDisabled with the
        /// two flags. The setter splits a direction string back into SendDisabled and
        /// ReceiveDisabled, so the two flags are what actually persist.
        /// </summary>
        public string Direction
        {
            get
            {
                return StreamDirectionHelper.SetReceiveDisabled(StreamDirectionHelper.SetSendDisabled("inactive", SendDisabled), ReceiveDisabled);
            }
            set
            {
                SendDisabled = StreamDirectionHelper.IsSendDisabled(value);
                ReceiveDisabled = StreamDirectionHelper.IsReceiveDisabled(value);
            }
        }

        /// <summary>
        /// -1 marks an unset bandwidth: SerializeProperties omits the key while the value is -1,
        /// and an absent key on deserialization leaves it at -1.
        /// </summary>
        private int _LocalBandwidth = -1;
        public int LocalBandwidth
        {
            get
            {
                return _LocalBandwidth;
            }
            set
            {
                _LocalBandwidth = value;
            }
        }

        /// <summary>
        /// Follows the same -1 unset convention as _LocalBandwidth.
        /// </summary>
        private int _RemoteBandwidth = -1;
        public int RemoteBandwidth
        {
            get
            {
                return _RemoteBandwidth;
            }
            set
            {
                _RemoteBandwidth = value;
            }
        }

        /// <summary>
        /// Zero is the default here, and SerializeProperties does not write maxFrameWidth or
        /// maxFrameHeight while they are 0.
        /// </summary>
        public int MaxFrameWidth { get; set; }

        public int MaxFrameHeight { get; set; }

        /// <summary>
        /// Read-only view of the first entry of Senders through Utility.FirstOrDefault; it is not
        /// serialized, only Senders is.
        /// </summary>
        public MediaSenderInfo Sender
        {
            get
            {
                return Utility.FirstOrDefault(Senders);
            }
        }

        public MediaSenderInfo[] Senders { get; set; }

        /// <summary>
        /// Read-only view of the first entry of Receivers; like Sender, it has no JSON key of its
        /// own.
        /// </summary>
        public MediaReceiverInfo Receiver
        {
            get
            {
                return Utility.FirstOrDefault(Receivers);
            }
        }

        public MediaReceiverInfo[] Receivers { get; set; }

        public string ControlTransportId { get; set; }

        public string ToJson()
        {
            return ToJson(this);
        }

        /// <summary>
        /// JsonSerializer.SerializeObject hands the instance and a key-to-JSON-text dictionary to
        /// SerializeProperties; nested arrays go in as already-encoded JSON strings.
        /// </summary>
        public static string ToJson(MediaStreamInfo mediaStreamInfo)
        {
            return JsonSerializer.SerializeObject(mediaStreamInfo, (info, dict) => info.SerializeProperties(dict));
        }

        /// <summary>
        /// A fresh instance from the parameterless constructor is fed each key and raw JSON value
        /// through DeserializeProperties, so fields whose keys are missing keep their initial
        /// values (-1 for the bandwidths, 0 for frame limits, null for arrays).
        /// </summary>
        public static MediaStreamInfo FromJson(string mediaStreamInfoJson)
        {
            return JsonSerializer.DeserializeObject(mediaStreamInfoJson, () => new MediaStreamInfo(), (info, key, value) => info.DeserializeProperties(key, value));
        }

        public static string ToJsonArray(MediaStreamInfo[] mediaStreamInfos)
        {
            return JsonSerializer.SerializeObjectArray(mediaStreamInfos, info => ToJson(info));
        }

        /// <summary>
        /// Returns null when JsonSerializer.DeserializeObjectArray yields null, otherwise copies
        /// the collected items into an array.
        /// </summary>
        public static MediaStreamInfo[] FromJsonArray(string mediaStreamInfosJson)
        {
            var mediaStreamInfos = JsonSerializer.DeserializeObjectArray(mediaStreamInfosJson, info => FromJson(info));
            return mediaStreamInfos == null ? null : mediaStreamInfos.ToArray();
        }

        /// <summary>
        /// Base keys are written first. Example: with MaxFrameWidth set to 640 and every other
        /// field of this class at its default, the only key this override adds is maxFrameWidth.
        /// </summary>
        protected override void SerializeProperties(Dictionary<string, string> jsonObject)
        {
            base.SerializeProperties(jsonObject);

            if (SendMuted)
            {
                jsonObject["sendMuted"] = JsonSerializer.SerializeBoolean(SendMuted);
            }

            if (SendDisabled)
            {
                jsonObject["sendDisabled"] = JsonSerializer.SerializeBoolean(SendDisabled);
            }

            if (ReceiveDisabled)
            {
                jsonObject["receiveDisabled"] = JsonSerializer.SerializeBoolean(ReceiveDisabled);
            }

            if (SendFormats != null)
            {
                jsonObject["sendFormats"] = FormatInfo.ToJsonArray(SendFormats);
            }

            if (ReceiveFormats != null)
            {
                jsonObject["receiveFormats"] = FormatInfo.ToJsonArray(ReceiveFormats);
            }

            if (SendEncodings != null)
            {
                jsonObject["sendEncodings"] = EncodingInfo.ToJsonArray(SendEncodings);
            }

            if (ReceiveEncodings != null)
            {
                jsonObject["receiveEncodings"] = EncodingInfo.ToJsonArray(ReceiveEncodings);
            }

            if (LocalBandwidth != -1)
            {
                jsonObject["localBandwidth"] = JsonSerializer.SerializeInteger(LocalBandwidth);
            }

            if (RemoteBandwidth != -1)
            {
                jsonObject["remoteBandwidth"] = JsonSerializer.SerializeInteger(RemoteBandwidth);
            }

            if (MaxFrameWidth != 0)
            {
                jsonObject["maxFrameWidth"] = JsonSerializer.SerializeInteger(MaxFrameWidth);
            }

            if (MaxFrameHeight != 0)
            {
                jsonObject["maxFrameHeight"] = JsonSerializer.SerializeInteger(MaxFrameHeight);
            }

            if (Senders != null)
            {
                jsonObject["senders"] = MediaSenderInfo.ToJsonArray(Senders);
            }

            if (Receivers != null)
            {
                jsonObject["receivers"] = MediaReceiverInfo.ToJsonArray(Receivers);
            }

            if (ControlTransportId != null)
            {
                jsonObject["controlTransportId"] = JsonSerializer.SerializeString(ControlTransportId);
            }
        }

        /// <summary>
        /// Every key goes to the base first and then to this switch; keys not listed here leave
        /// this class unchanged. The .Value unwrapping assumes each scalar key deserializes to a
        /// value.
        /// </summary>
        protected override void DeserializeProperties(string key, string valueJson)
        {
            base.DeserializeProperties(key, valueJson);

            switch (key)
            {
                case "sendMuted":
                    SendMuted = JsonSerializer.DeserializeBoolean(valueJson).Value;
                    break;

                case "sendDisabled":
                    SendDisabled = JsonSerializer.DeserializeBoolean(valueJson).Value;
                    break;

                case "receiveDisabled":
                    ReceiveDisabled = JsonSerializer.DeserializeBoolean(valueJson).Value;
                    break;

                case "sendFormats":
                    SendFormats = FormatInfo.FromJsonArray(valueJson);
                    break;

                case "receiveFormats":
                    ReceiveFormats = FormatInfo.FromJsonArray(valueJson);
                    break;

                case "sendEncodings":
                    SendEncodings = EncodingInfo.FromJsonArray(valueJson);
                    break;

                case "receiveEncodings":
                    ReceiveEncodings = EncodingInfo.FromJsonArray(valueJson);
                    break;

                case "localBandwidth":
                    LocalBandwidth = JsonSerializer.DeserializeInteger(valueJson).Value;
                    break;

                case "remoteBandwidth":
                    RemoteBandwidth = JsonSerializer.DeserializeInteger(valueJson).Value;
                    break;

                case "maxFrameWidth":
                    MaxFrameWidth = JsonSerializer.DeserializeInteger(valueJson).Value;
                    break;

                case "maxFrameHeight":
                    MaxFrameHeight = JsonSerializer.DeserializeInteger(valueJson).Value;
                    break;

                case "senders":
                    Senders = MediaSenderInfo.FromJsonArray(valueJson);
                    break;

                case "receivers":
                    Receivers = MediaReceiverInfo.FromJsonArray(valueJson);
                    break;

                case "controlTransportId":
                    ControlTransportId = JsonSerializer.DeserializeString(valueJson);
                    break;
            }
        }

        /// <summary>
        /// A null lastStats marks the first sample: the arrays are used as they are and every child
        /// is built without a previous entry. stats must be non-null. Fields whose source is null
        /// (no transport, no senders, no receivers) keep whatever they held before.
        /// </summary>
        internal void PopulateInfos(MediaStreamStats stats, MediaStreamStats lastStats)
        {
            var first = lastStats == null;

            var transport = stats.Transport;
            if (transport != null)
            {
                TransportId = transport.Id;

                // When the RTCP transport is absent or is the transport itself, the control id
                // falls back to TransportId, so ControlTransportId is set whenever a transport
                // exists.
                var rtcpTransport = transport.RtcpTransport;
                if (rtcpTransport != null && rtcpTransport != transport)
                {
                    ControlTransportId = rtcpTransport.Id;
                }
                else
                {
                    ControlTransportId = TransportId;
                }
            }

            // On later samples Info.ProcessArray combines the current and previous sender arrays.
            // Its result decides whether Senders is rebuilt and how many entries it gets, while
            // each entry is built from the current sender at the same index.
            var senders = first ? stats.Senders : Info.ProcessArray(stats.Senders, lastStats.Senders);
            if (senders != null)
            {
                Senders = new MediaSenderInfo[senders.Length];
                for (var i = 0; i < senders.Length; i++)
                {
                    var sender = stats.Senders[i];
                    // Previous entries are matched by Id rather than by position, so a sender that
                    // changed index still gets its earlier stats; a new sender gets null.
                    var lastSender = first ? null : FindMatchingSender(lastStats.Senders, sender.Id);
                    Senders[i] = new MediaSenderInfo(sender, lastSender);
                }
            }

            // Receivers follow the same steps as senders: processed array for the count, Id match
            // for the previous entry.
            var receivers = first ? stats.Receivers : Info.ProcessArray(stats.Receivers, lastStats.Receivers);
            if (receivers != null)
            {
                Receivers = new MediaReceiverInfo[receivers.Length];
                for (var i = 0; i < receivers.Length; i++)
                {
                    var receiver = stats.Receivers[i];
                    var lastReceiver = first ? null : FindMatchingReceiver(lastStats.Receivers, receiver.Id);
                    Receivers[i] = new MediaReceiverInfo(receiver, lastReceiver);
                }
            }
        }

        /// <summary>
        /// Linear search returning the first sender whose Id equals id as a string value, or null
        /// when the array is null or holds no match.
        /// </summary>
        private MediaSenderStats FindMatchingSender(MediaSenderStats[] senders, string id)
        {
            if (senders != null)
            {
                foreach (var sender in senders)
                {
                    if (sender.Id == id)
                    {
                        return sender;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Receiver counterpart of FindMatchingSender, with the same first-match and null results.
        /// </summary>
        private MediaReceiverStats FindMatchingReceiver(MediaReceiverStats[] receivers, string id)
        {
            if (receivers != null)
            {
                foreach (var receiver in receivers)
                {
                    if (receiver.Id == id)
                    {
                        return receiver;
                    }
                }
            }
            return null;
        }
    }
}
