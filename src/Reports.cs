/*
 * Defines report types that hold counters as nullable numbers and convert to and from JSON through
 * the shared JsonSerializer. Each report writes its fields into a string-keyed dictionary in
 * SerializeProperties after the base class writes its own. It reads them back one key at a time in
 * DeserializeProperties, letting the base see each key first. Internal constructors build
 * candidate-pair, data-stream and media-component reports from a current stats object and an
 * optional earlier one, passing each pair of values to ProcessLong or ProcessInteger. EventBatch
 * wraps an EventInfo array under the key "batch", and EventType holds event-name strings and maps
 * connection states to them.
 */
using System;
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch
{
    /// <summary>
    /// Reports the traffic and connectivity-check counters of one candidate pair, plus two
    /// round-trip times kept as nullable ints rather than longs.
    /// </summary>
    public class CandidatePairReport : Report
    {
        /// <summary>
        /// The bytes sent.
        /// </summary>
        public long? BytesSent { get; set; }

        /// <summary>
        /// The bytes received.
        /// </summary>
        public long? BytesReceived
        {
            get;
            set;
        }

        /// <summary>
        /// The requests sent.
        /// </summary>
        public long? RequestsSent { get; set; }

        /// <summary>
        /// The requests received.
        /// </summary>
        public long? RequestsReceived { get; set; }

        /// <summary>
        /// The responses sent.
        /// </summary>
        public long? ResponsesSent { get; set; }

        /// <summary>
        /// The responses received.
        /// </summary>
        public long? ResponsesReceived { get; set; }

        /// <summary>
        /// The consent requests sent.
        /// </summary>
        public long? ConsentRequestsSent { get; set; }

        /// <summary>
        /// The consent requests received.
        /// </summary>
        public long? ConsentRequestsReceived { get; set; }

        /// <summary>
        /// The consent responses sent.
        /// </summary>
        public long? ConsentResponsesSent { get; set; }

        /// <summary>
        /// The consent responeses received.
        /// </summary>
        public long? ConsentResponsesReceived { get; set; }

        /// <summary>
        /// The total round trip time.
        /// </summary>
        public int? TotalRoundTripTime { get; set; }

        /// <summary>
        /// The currnet round trip time.
        /// </summary>
        public int? CurrentRoundTripTime { get; set; }

        public string ToJson()
        {
            return ToJson(this);
        }

        public CandidatePairReport()
        {
        }

        /// <summary>
        /// Both arguments are read directly, so stats must be non-null. A null lastStats is allowed
        /// and means there is no earlier sample.
        /// </summary>
        internal CandidatePairReport(CandidatePairStats stats, CandidatePairStats lastStats)
        {
            // With no earlier sample, each counter is paired with 0. For example, stats.BytesSent
            // of 1500 and a null lastStats give ProcessLong(1500, 0).
            var useZero = lastStats == null;
            // When lastStats exists, its field of the same name is passed as the second argument,
            // and that field may itself be null.
            BytesSent = ProcessLong(stats.BytesSent, useZero ? 0 : lastStats.BytesSent);
            BytesReceived = ProcessLong(stats.BytesReceived, useZero ? 0 : lastStats.BytesReceived);
            RequestsSent = ProcessLong(stats.RequestsSent, useZero ? 0 : lastStats.RequestsSent);
            RequestsReceived = ProcessLong(stats.RequestsReceived, useZero ? 0 : lastStats.RequestsReceived);
            ResponsesSent = ProcessLong(stats.ResponsesSent, useZero ? 0 : lastStats.ResponsesSent);
            ResponsesReceived = ProcessLong(stats.ResponsesReceived, useZero ? 0 : lastStats.ResponsesReceived);
            ConsentRequestsSent = ProcessLong(stats.ConsentRequestsSent, useZero ? 0 : lastStats.ConsentRequestsSent);
            ConsentRequestsReceived = ProcessLong(stats.ConsentRequestsReceived, useZero ? 0 : lastStats.ConsentRequestsReceived);
            ConsentResponsesSent = ProcessLong(stats.ConsentResponsesSent, useZero ? 0 : lastStats.ConsentResponsesSent);
            ConsentResponsesReceived = ProcessLong(stats.ConsentResponsesReceived, useZero ? 0 : lastStats.ConsentResponsesReceived);
            // The round-trip times go through ProcessInteger because they are int? instead of
            // long?.
            TotalRoundTripTime = ProcessInteger(stats.TotalRoundTripTime, useZero ? 0 : lastStats.TotalRoundTripTime);
            CurrentRoundTripTime = ProcessInteger(stats.CurrentRoundTripTime, useZero ? 0 : lastStats.CurrentRoundTripTime);
        }

        /// <summary>
        /// Convert to JSON.
        /// </summary>
        /// <param name="instance">The instance to convert.</param>
        /// <returns></returns>
        public static string ToJson(CandidatePairReport instance)
        {
            // The lambda runs inside this class, which is what lets it reach the protected
            // SerializeProperties override.
            return JsonSerializer.SerializeObject(instance, (obj, jsonObject) => obj.SerializeProperties(jsonObject));
        }

        /// <summary>
        /// Convert from JSON.
        /// </summary>
        /// <param name="instanceJson">The JSON to use.</param>
        /// <returns></returns>
        public static CandidatePairReport FromJson(string instanceJson)
        {
            // An empty report is created first; then DeserializeProperties is called once per key,
            // so keys absent from the JSON leave their properties null.
            return JsonSerializer.DeserializeObject(instanceJson, () => new CandidatePairReport(),
                (obj, key, valueJson) => obj.DeserializeProperties(key, valueJson));
        }

        /// <summary>
        /// Convert an array to JSON.
        /// </summary>
        /// <param name="array">The array to convert to JSON.</param>
        /// <returns></returns>
        public static string ToJsonArray(CandidatePairReport[] array)
        {
            // Each element is converted by the single-instance ToJson passed as a method group.
            return JsonSerializer.SerializeObjectArray(array, ToJson);
        }

        /// <summary>
        /// Convert an array from JSON.
        /// </summary>
        /// <param name="arrayJson">The JSON to use.</param>
        /// <returns></returns>
        public static CandidatePairReport[] FromJsonArray(string arrayJson)
        {
            var results = JsonSerializer.DeserializeObjectArray(arrayJson, FromJson);
            // A null result from DeserializeObjectArray is passed on as null instead of being
            // turned into an empty array.
            return results == null ? null : results.ToArray();
        }

        /// <summary>
        /// Base keys are written first, so a key written here with the same name would overwrite
        /// the base value in the dictionary.
        /// </summary>
        protected override void SerializeProperties(Dictionary<string, string> jsonObject)
        {
            base.SerializeProperties(jsonObject);
            // Null counters are left out of the JSON entirely rather than written as null. A round
            // trip through FromJson therefore still yields null for them.
            if (BytesSent != null)
            {
                jsonObject["bytesSent"] = JsonSerializer.SerializeLong(BytesSent);
            }
            if (BytesReceived != null)
            {
                jsonObject["bytesReceived"] = JsonSerializer.SerializeLong(BytesReceived);
            }
            if (RequestsSent != null)
            {
                jsonObject["requestsSent"] = JsonSerializer.SerializeLong(RequestsSent);
            }
            if (RequestsReceived != null)
            {
                jsonObject["requestsReceived"] = JsonSerializer.SerializeLong(RequestsReceived);
            }
            if (ResponsesSent != null)
            {
                jsonObject["responsesSent"] = JsonSerializer.SerializeLong(ResponsesSent);
            }
            if (ResponsesReceived != null)
            {
                jsonObject["responsesReceived"] = JsonSerializer.SerializeLong(ResponsesReceived);
            }
            if (ConsentRequestsSent != null)
            {
                jsonObject["consentRequestsSent"] = JsonSerializer.SerializeLong(ConsentRequestsSent);
            }
            if (ConsentRequestsReceived != null)
            {
                jsonObject["consentRequestsReceived"] = JsonSerializer.SerializeLong(ConsentRequestsReceived);
            }
            if (ConsentResponsesSent != null)
            {
                jsonObject["consentResponsesSent"] = JsonSerializer.SerializeLong(ConsentResponsesSent);
            }
            if (ConsentResponsesReceived != null)
            {
                jsonObject["consentResponsesReceived"] = JsonSerializer.SerializeLong(ConsentResponsesReceived);
            }
            if (TotalRoundTripTime != null)
            {
                jsonObject["totalRoundTripTime"] = JsonSerializer.SerializeInteger(TotalRoundTripTime);
            }
            if (CurrentRoundTripTime != null)
            {
                jsonObject["currentRoundTripTime"] = JsonSerializer.SerializeInteger(CurrentRoundTripTime);
            }
        }

        /// <summary>
        /// The base class sees every key before this switch does, so shared keys are handled there.
        /// </summary>
        protected override void DeserializeProperties(string key, string valueJson)
        {
            base.DeserializeProperties(key, valueJson);
            // There is no default case, so keys this class does not know are ignored without
            // error.
            switch (key)
            {
                case "bytesSent":
                    BytesSent = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "bytesReceived":
                    BytesReceived = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "requestsSent":
                    RequestsSent = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "requestsReceived":
                    RequestsReceived = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "responsesSent":
                    ResponsesSent = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "responsesReceived":
                    ResponsesReceived = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "consentRequestsSent":
                    ConsentRequestsSent = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "consentRequestsReceived":
                    ConsentRequestsReceived = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "consentResponsesSent":
                    ConsentResponsesSent = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "consentResponsesReceived":
                    ConsentResponsesReceived = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "totalRoundTripTime":
                    // Round-trip times are read back as integers, matching how they were written.
                    TotalRoundTripTime = JsonSerializer.DeserializeInteger(valueJson);
                    break;
                case "currentRoundTripTime":
                    CurrentRoundTripTime = JsonSerializer.DeserializeInteger(valueJson);
                    break;
            }
        }
    }

    /// <summary>
    /// Reports message and byte counters for one channel, identified by Id. Unlike the other
    /// reports, it has no constructor that takes stats.
    /// </summary>
    public class ChannelReport : Report
    {
        /// <summary>
        /// The channel ID.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The messages sent.
        /// </summary>
        public long? MessagesSent
        {
            get;
            set;
        }

        /// <summary>
        /// The message bytes sent.
        /// </summary>
        public long? MessageBytesSent
        {
            get;
            set;
        }

        /// <summary>
        /// The messages received.
        /// </summary>
        public long? MessagesReceived
        {
            get;
            set;
        }

        /// <summary>
        /// The message bytes received.
        /// </summary>
        public long? MessageBytesReceived
        {
            get;
            set;
        }

        public ChannelReport()
        {
        }

        /// <summary>
        /// The Id is serialized as a string and, like the counters, is left out when null.
        /// </summary>
        protected override void SerializeProperties(Dictionary<string, string> jsonObject)
        {
            base.SerializeProperties(jsonObject);
            if (Id != null)
            {
                jsonObject["id"] = JsonSerializer.SerializeString(Id);
            }
            if (MessagesSent != null)
            {
                jsonObject["messagesSent"] = JsonSerializer.SerializeLong(MessagesSent);
            }
            if (MessageBytesSent != null)
            {
                jsonObject["messageBytesSent"] = JsonSerializer.SerializeLong(MessageBytesSent);
            }
            if (MessagesReceived != null)
            {
                jsonObject["messagesReceived"] = JsonSerializer.SerializeLong(MessagesReceived);
            }
            if (MessageBytesReceived != null)
            {
                jsonObject["messageBytesReceived"] = JsonSerializer.SerializeLong(MessageBytesReceived);
            }
        }

        /// <summary>
        /// Compares Id and the four counters field by field and stops at the first difference.
        /// otherReport must not be null, because its Id is read straight away.
        /// </summary>
        internal bool IsEquivalent(ChannelReport otherReport)
        {
            // String inequality in C# compares contents, so two separately built ids with the same
            // characters count as equal here.
            if (Id != otherReport.Id)
            {
                return false;
            }
            // Lifted nullable comparison treats two nulls as equal, and null against any value as
            // different; for example, null versus 0 returns false.
            if (MessagesSent != otherReport.MessagesSent)
            {
                return false;
            }
            if (MessageBytesSent != otherReport.MessageBytesSent)
            {
                return false;
            }
            if (MessagesReceived != otherReport.MessagesReceived)
            {
                return false;
            }
            if (MessageBytesReceived != otherReport.MessageBytesReceived)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Recognises the same five keys that SerializeProperties writes and ignores any others.
        /// </summary>
        protected override void DeserializeProperties(string key, string valueJson)
        {
            base.DeserializeProperties(key, valueJson);
            switch (key)
            {
                case "id":
                    Id = JsonSerializer.DeserializeString(valueJson);
                    break;
                case "messagesSent":
                    MessagesSent = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "messageBytesSent":
                    MessageBytesSent = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "messagesReceived":
                    MessagesReceived = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "messageBytesReceived":
                    MessageBytesReceived = JsonSerializer.DeserializeLong(valueJson);
                    break;
            }
        }

        /// <summary>
        /// Convert the report to JSON.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            return ToJson(this);
        }

        /// <summary>
        /// Convert to JSON.
        /// </summary>
        /// <param name="instance">The instance to convert.</param>
        /// <returns></returns>
        public static string ToJson(ChannelReport instance)
        {
            // Dispatches to the protected SerializeProperties through a lambda, like the other
            // report types.
            return JsonSerializer.SerializeObject(instance, (info, dict) => info.SerializeProperties(dict));
        }

        /// <summary>
        /// Convert from JSON.
        /// </summary>
        /// <param name="instanceJson">The JSON to use.</param>
        /// <returns></returns>
        public static ChannelReport FromJson(string instanceJson)
        {
            // Properties stay null for keys the JSON lacks, because the default constructor sets
            // none of them.
            return JsonSerializer.DeserializeObject(instanceJson, () => new ChannelReport(),
                (info, key, value) => info.DeserializeProperties(key, value));
        }

        /// <summary>
        /// Convert an array to JSON.
        /// </summary>
        /// <param name="array">The array to convert to JSON.</param>
        /// <returns></returns>
        public static string ToJsonArray(ChannelReport[] array)
        {
            // Uses the static ToJson for each element, so every array entry has the same layout as
            // a single report.
            return JsonSerializer.SerializeObjectArray(array, ToJson);
        }

        /// <summary>
        /// Convert an array from JSON.
        /// </summary>
        /// <param name="arrayJson">The JSON to use.</param>
        /// <returns></returns>
        public static ChannelReport[] FromJsonArray(string arrayJson)
        {
            var results = JsonSerializer.DeserializeObjectArray(arrayJson, FromJson);
            // A null parse result gives null, not an empty array.
            return results == null ? null : results.ToArray();
        }
    }

    /// <summary>
    /// Reports message and byte counts for one data stream, using the same pairing of current and
    /// earlier stats as the other stats-based reports.
    /// </summary>
    public class DataStreamReport : Report
    {
        public long? MessagesSent { get; set; }

        public long? BytesSent { get; set; }

        public long? MessagesReceived { get; set; }

        public long? BytesReceived { get; set; }

        public DataStreamReport()
        {
        }

        /// <summary>
        /// stats must be non-null. A null lastStats makes every counter pair with 0.
        /// </summary>
        internal DataStreamReport(DataStreamStats stats, DataStreamStats lastStats,
            string eventType)
        {
            // For example, stats.MessagesSent of 12 and a null lastStats give ProcessLong(12, 0).
            var useZero = lastStats == null;
            MessagesSent = ProcessLong(stats.MessagesSent, useZero ? 0 : lastStats.MessagesSent);
            BytesSent = ProcessLong(stats.BytesSent, useZero ? 0 : lastStats.BytesSent);
            MessagesReceived = ProcessLong(stats.MessagesReceived, useZero ? 0 : lastStats.MessagesReceived);
            BytesReceived = ProcessLong(stats.BytesReceived, useZero ? 0 : lastStats.BytesReceived);
        }

        /// <summary>
        /// Writes the four counters under camel-case keys after the base keys and skips any that
        /// are null.
        /// </summary>
        protected override void SerializeProperties(Dictionary<string, string> jsonObject)
        {
            base.SerializeProperties(jsonObject);
            if (MessagesSent != null)
            {
                jsonObject["messagesSent"] = JsonSerializer.SerializeLong(MessagesSent);
            }
            if (BytesSent != null)
            {
                jsonObject["bytesSent"] = JsonSerializer.SerializeLong(BytesSent);
            }
            if (MessagesReceived != null)
            {
                jsonObject["messagesReceived"] = JsonSerializer.SerializeLong(MessagesReceived);
            }
            if (BytesReceived != null)
            {
                jsonObject["bytesReceived"] = JsonSerializer.SerializeLong(BytesReceived);
            }
        }

        /// <summary>
        /// Keys other than the four counters fall through the switch after the base class has seen
        /// them.
        /// </summary>
        protected override void DeserializeProperties(string key, string valueJson)
        {
            base.DeserializeProperties(key, valueJson);
            switch (key)
            {
                case "messagesSent":
                    MessagesSent = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "bytesSent":
                    BytesSent = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "messagesReceived":
                    MessagesReceived = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "bytesReceived":
                    BytesReceived = JsonSerializer.DeserializeLong(valueJson);
                    break;
            }
        }

        public string ToJson()
        {
            return ToJson(this);
        }

        /// <summary>
        /// Has no array variants, unlike CandidatePairReport and ChannelReport.
        /// </summary>
        public static string ToJson(DataStreamReport dataStreamReport)
        {
            return JsonSerializer.SerializeObject(dataStreamReport, (info, dict) => info.SerializeProperties(dict));
        }

        public static DataStreamReport FromJson(string dataStreamReportJson)
        {
            // The factory gives an empty report that the per-key callback then fills.
            return JsonSerializer.DeserializeObject(dataStreamReportJson, () => new DataStreamReport(),
                (info, key, value) => info.DeserializeProperties(key, value));
        }
    }

    /// <summary>
    /// Represents an event batch.
    /// </summary>
    public class EventBatch
    {
        /// <summary>
        /// The events.
        /// </summary>
        public EventInfo[] Events
        {
            get;
            set;
        }

        /// <summary>
        /// Convert the instance to JSON.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            return ToJson(this);
        }

        /// <summary>
        /// Convert to JSON.
        /// </summary>
        /// <param name="instance">The instance to convert.</param>
        /// <returns></returns>
        public static string ToJson(EventBatch instance)
        {
            // EventBatch has no base class, so only the "batch" key is written.
            return JsonSerializer.SerializeObject(instance, (obj, jsonObject) => obj.SerializeProperties(jsonObject));
        }

        /// <summary>
        /// Convert from JSON.
        /// </summary>
        /// <param name="instanceJson">The JSON to use.</param>
        /// <returns></returns>
        public static EventBatch FromJson(string instanceJson)
        {
            // Unlike the reports, the per-key callback here is named DeserializeProperty and
            // handles only one key.
            return JsonSerializer.DeserializeObject(instanceJson, () => new EventBatch(), (obj, key, valueJson) => obj.DeserializeProperty(key, valueJson));
        }

        /// <summary>
        /// Not virtual, so a derived class cannot add keys through this method.
        /// </summary>
        protected void SerializeProperties(Dictionary<string, string> jsonObject)
        {
            if (Events != null)
            {
                // The whole event array is converted by EventInfo.ToJsonArray and stored as one
                // JSON value, and a null Events leaves the key out.
                jsonObject["batch"] = EventInfo.ToJsonArray(Events);
            }
        }

        protected void DeserializeProperty(string key, string valueJson)
        {
            // Every key except "batch" is ignored, so a batch without it keeps Events null.
            if (key == "batch")
            {
                Events = EventInfo.FromJsonArray(valueJson);
            }
        }
    }

    /// <summary>
    /// Represents all event types.
    /// </summary>
    public static class EventType
    {
        /// <summary>
        /// Names follow a dotted component.action pattern in lower case; callers compare against
        /// these exact strings.
        /// </summary>
        public const string GatewayStarted = "gateway.started";
        public const string GatewayStopped = "gateway.stopped";
        public const string GatewayStats = "gateway.stats";
        public const string MediaServerStarted = "mediaserver.started";
        public const string MediaServerStopped = "mediaserver.stopped";
        public const string MediaServerRegistered = "mediaserver.registered";
        public const string MediaServerUnregistered = "mediaserver.unregistered";
        public const string MediaServerStats = "mediaserver.stats";
        public const string SipConnectorStarted = "sipconnector.started";
        public const string SipConnectorStopped = "sipconnector.stopped";
        public const string SipConnectorRegistered = "sipconnector.registered";
        public const string SipConnectorUnregistered = "sipconnector.unregistered";
        public const string SipConnectorStats = "sipconnector.stats";
        public const string ClientRegistered = "client.registered";
        public const string ClientUnregistered = "client.unregistered";
        public const string ClientStats = "client.stats";
        public const string ClientUpdated = "client.updated";
        public const string ChannelActivated = "channel.activated";
        public const string ChannelDeactivated = "channel.deactivated";
        public const string ChannelClientJoined = "channel.client.joined";
        public const string ChannelClientLeft = "channel.client.left";
        public const string ConnectionInitializing = "connection.initializing";
        public const string ConnectionConnecting = "connection.connecting";
        public const string ConnectionConnected = "connection.connected";
        public const string ConnectionClosing = "connection.closing";
        public const string ConnectionClosed = "connection.closed";
        public const string ConnectionFailing = "connection.failing";
        public const string ConnectionFailed = "connection.failed";
        public const string ConnectionStats = "connection.stats";
        public const string ConnectionUpdated = "connection.updated";

        /// <summary>
        /// Returns the connection event name for a state. For example, ConnectionState.Failing
        /// gives "connection.failing".
        /// </summary>
        public static string FromConnectionState(ConnectionState connectionState)
        {
            switch (connectionState)
            {
                case ConnectionState.Initializing:
                    return ConnectionInitializing;
                case ConnectionState.Connecting:
                    return ConnectionConnecting;
                case ConnectionState.Connected:
                    return ConnectionConnected;
                case ConnectionState.Closing:
                    return ConnectionClosing;
                case ConnectionState.Closed:
                    return ConnectionClosed;
                case ConnectionState.Failing:
                    return ConnectionFailing;
                case ConnectionState.Failed:
                    return ConnectionFailed;
                // Any value not listed above, including an undefined enum value cast from an
                // integer, gives null, so callers must handle a null event name.
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Abstract base for media reports that adds five feedback counters: negative acknowledgments
    /// and picture-loss, full-intra, loss-report and slice-loss requests. Only derived types can be
    /// instantiated or read from JSON.
    /// </summary>
    public abstract class MediaComponentReport : Report
    {
        /// <summary>
        /// Negative acknowledgment count.
        /// </summary>
        public long? NackCount { get; set; }

        /// <summary>
        /// Picture loss indication count.
        /// </summary>
        public long? PliCount { get; set; }

        /// <summary>
        /// Full intra request count.
        /// </summary>
        public long? FirCount { get; set; }

        /// <summary>
        /// Loss report request count.
        /// </summary>
        public long? LrrCount { get; set; }

        /// <summary>
        /// Slice loss indication count.
        /// </summary>
        public long? SliCount { get; set; }

        public MediaComponentReport()
        {
        }

        /// <summary>
        /// stats must be non-null. A null lastStats pairs each counter with 0, as in the other
        /// stats-based constructors.
        /// </summary>
        internal MediaComponentReport(MediaComponentStats stats, MediaComponentStats lastStats)
        {
            var useZero = lastStats == null;
            // For example, stats.NackCount of 7 and lastStats.NackCount of 4 give ProcessLong(7,
            // 4).
            NackCount = ProcessLong(stats.NackCount, useZero ? 0 : lastStats.NackCount);
            PliCount = ProcessLong(stats.PliCount, useZero ? 0 : lastStats.PliCount);
            FirCount = ProcessLong(stats.FirCount, useZero ? 0 : lastStats.FirCount);
            SliCount = ProcessLong(stats.SliCount, useZero ? 0 : lastStats.SliCount);
            LrrCount = ProcessLong(stats.LrrCount, useZero ? 0 : lastStats.LrrCount);
        }

        /// <summary>
        /// Derived reports call this through base.SerializeProperties, so these five keys appear
        /// alongside theirs.
        /// </summary>
        protected override void SerializeProperties(Dictionary<string, string> jsonObject)
        {
            base.SerializeProperties(jsonObject);
            if (NackCount != null)
            {
                jsonObject["nackCount"] = JsonSerializer.SerializeLong(NackCount);
            }
            if (PliCount != null)
            {
                jsonObject["pliCount"] = JsonSerializer.SerializeLong(PliCount);
            }
            if (FirCount != null)
            {
                jsonObject["firCount"] = JsonSerializer.SerializeLong(FirCount);
            }
            if (LrrCount != null)
            {
                jsonObject["lrrCount"] = JsonSerializer.SerializeLong(LrrCount);
            }
            if (SliCount != null)
            {
                jsonObject["sliCount"] = JsonSerializer.SerializeLong(SliCount);
            }
        }

        /// <summary>
        /// Derived reports should call this before their own switch so the feedback counters are
        /// still read.
        /// </summary>
        protected override void DeserializeProperties(string key, string valueJson)
        {
            base.DeserializeProperties(key, valueJson);
            switch (key)
            {
                case "nackCount":
                    NackCount = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "pliCount":
                    PliCount = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "firCount":
                    FirCount = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "lrrCount":
                    LrrCount = JsonSerializer.DeserializeLong(valueJson);
                    break;
                case "sliCount":
                    SliCount = JsonSerializer.DeserializeLong(valueJson);
                    break;
            }
        }
    }
}
