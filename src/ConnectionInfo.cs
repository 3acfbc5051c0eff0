using System;
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch
{
	/// <summary>
	/// This class encapsulates the information associated with a connection.
	/// </summary>
	public class ConnectionInfo : Info
	{
		/// <summary>
		/// Initializes a new instance of the ConnectionInfo class.
		/// </summary>		
		public ConnectionInfo()
		{
		}

		/// <summary>
		/// Initializes a new instance of the ConnectionInfo class.
		/// </summary>
		public ConnectionInfo(string userId, string userAlias, string deviceId, string deviceAlias, string clientId, string clientTag, string[] clientRoles, string id, string tag, string type, string mediaId, bool localAudioMuted, bool localVideoMuted, string audioDirection, string videoDirection, string dataDirection, FormatInfo[] audioFormats, FormatInfo[] videoFormats)
		{
			UserId = userId;
			UserAlias = userAlias;
			DeviceId = deviceId;
			DeviceAlias = deviceAlias;
			ClientId = clientId;
			ClientTag = clientTag;
			ClientRoles = clientRoles;
			Id = id;
			Tag = tag;
			Type = type;
			MediaId = mediaId;
			// Null leaves the stream absent; a non-null value creates a stream. The mute flags
			// below only act when true, so passing false never creates a stream.
			if (audioDirection != null)
			{
				AudioDirection = audioDirection;
			}
			if (videoDirection != null)
			{
				VideoDirection = videoDirection;
			}
			if (dataDirection != null)
			{
				DataDirection = dataDirection;
			}
			if (localAudioMuted)
			{
				LocalAudioMuted = localAudioMuted;
			}
			if (localVideoMuted)
			{
				LocalVideoMuted = localVideoMuted;
			}
			if (audioFormats != null)
			{
				AudioFormats = audioFormats;
			}
			if (videoFormats != null)
			{
				VideoFormats = videoFormats;
			}
		}

		/// <summary>
		/// Initializes a new instance of the ConnectionInfo class.
		/// </summary>
		public ConnectionInfo(string userId, string deviceId, string clientId, string id, string tag, string type, string mediaId, bool localAudioMuted, bool localVideoMuted, string audioDirection, string videoDirection, string dataDirection, FormatInfo[] audioFormats, FormatInfo[] videoFormats)
		{
			UserId = userId;
			DeviceId = deviceId;
			ClientId = clientId;
			Id = id;
			Tag = tag;
			Type = type;
			MediaId = mediaId;
			if (audioDirection != null)
			{
				AudioDirection = audioDirection;
			}
			if (videoDirection != null)
			{
				VideoDirection = videoDirection;
			}
			if (dataDirection != null)
			{
				DataDirection = dataDirection;
			}
			if (localAudioMuted)
			{
				LocalAudioMuted = localAudioMuted;
			}
			if (localVideoMuted)
			{
				LocalVideoMuted = localVideoMuted;
			}
			if (audioFormats != null)
			{
				AudioFormats = audioFormats;
			}
			if (videoFormats != null)
			{
				VideoFormats = videoFormats;
			}
		}

		/// <summary>
		/// Keeps only the routing ids. Inflate then fills in the descriptive fields without
		/// overwriting anything with null.
		/// </summary>
		internal ConnectionInfo(string id, string applicationId, string channelId, string userId, string deviceId, string clientId)
		{
			Id = id;
			ApplicationId = applicationId;
			ChannelId = channelId;
			UserId = userId;
			DeviceId = deviceId;
			ClientId = clientId;
		}

		internal void Inflate(string userAlias, string deviceAlias, string clientTag, string[] clientRoles)
		{
			if (userAlias != null)
			{
				UserAlias = userAlias;
			}
			if (deviceAlias != null)
			{
				DeviceAlias = deviceAlias;
			}
			if (clientTag != null)
			{
				ClientTag = clientTag;
			}
			if (clientRoles != null)
			{
				ClientRoles = clientRoles;
			}
		}

		internal bool SerializeLegacyProperties
		{ get; set; } = true;

		/// <summary>
		/// Serialize this instance of ConnectionInfo to JSON.
		/// </summary>
		public string ToJson()
		{
			return ToJson(this);
		}

		/// <summary>
		/// The application identifier for the connection.
		/// </summary>
		public string ApplicationId
		{ get; set; }

		/// <summary>
		/// The channel identifier for the connection.
		/// </summary>
		public string ChannelId
		{ get; set; }

		/// <summary>
		/// The user identifier for the connection.
		/// </summary>
		public string UserId
		{ get; set; }

		/// <summary>
		/// The user alias for the connection.
		/// </summary>
		public string UserAlias
		{ get; set; }

		/// <summary>
		/// The device identifier for the connection.
		/// </summary>
		public string DeviceId
		{ get; set; }

		/// <summary>
		/// The device alias for the connection.
		/// </summary>
		public string DeviceAlias
		{ get; set; }

		/// <summary>
		/// The client identifier for the connection.
		/// </summary>
		public string ClientId
		{ get; set; }

		/// <summary>
		/// The client tag for the connection.
		/// </summary>
		public string ClientTag
		{ get; set; }

		/// <summary>
		/// The client roles for the connection.
		/// </summary>
		public string[] ClientRoles
		{ get; set; }

		/// <summary>
		/// The external identifier for the connection.
		/// </summary>
		public string ExternalId
		{ get; set; }

		/// <summary>
		/// Not in use.
		/// </summary>
		public string State
		{ get; set; }

		/// <summary>
		/// The tag for the connection.
		/// </summary>
		public string Tag
		{ get; set; }

		/// <summary>
		/// The type of the connection (peer, sfu, or mcu).
		/// </summary>
		public string Type
		{ get; set; }

		/// <summary>
		/// Indicates whether or not the connection is being recorded via an associated SFU recorder.
		/// </summary>
		public bool Recording
		{ get; set; }

		/// <summary>
		/// In the event of a failure, this property will contain the associated error details.
		/// </summary>
		public Error Error
		{ get; set; }

		/// <summary>
		/// The media identifier for the connection.
		/// </summary>
		public string MediaId
		{ get; set; }

		/// <summary>
		/// Not in use.
		/// </summary>
		public string RemoteConnectionId
		{ get; set; }

		/// <summary>
		/// Not in use.
		/// </summary>
		public string RemoteMediaId
		{ get; set; }

		/// <summary>
		/// The audio stream information for the connection.
		/// </summary>
		public MediaStreamInfo AudioStream
		{
			// Single-stream view over AudioStreams: it reads the first element, and setting it
			// replaces the whole array with one element, or with null. Any extra streams are
			// dropped on set.
			get { return Utility.FirstOrDefault(AudioStreams); }
			set { AudioStreams = value == null ? null : new MediaStreamInfo[] { value }; }
		}

		/// <summary>
		/// Collection of audio streams for the connection.
		/// </summary>
		public MediaStreamInfo[] AudioStreams
		{ get; set; }

		/// <summary>
		/// The video stream information for the connection.
		/// </summary>
		public MediaStreamInfo VideoStream
		{
			// Same single-stream view as AudioStream. Setting it discards every video stream but
			// the first.
			get { return Utility.FirstOrDefault(VideoStreams); }
			set { VideoStreams = value == null ? null : new MediaStreamInfo[] { value }; }
		}

		/// <summary>
		/// Collection of video streams for the connection.
		/// </summary>
		public MediaStreamInfo[] VideoStreams
		{ get; set; }

		/// <summary>
		/// The data stream information for the connection.
		/// </summary>
		public DataStreamInfo DataStream
		{ get; set; }

		/// <summary>
		/// Collection of transports for the connection.
		/// </summary>
		public TransportInfo[] Transports
		{ get; set; }

		/// <summary>
		/// Indicates whether or not the connection has audio.
		/// </summary>
		public bool HasAudio
		{
			get { return AudioStream != null; }
		}

		/// <summary>
		/// Indicates whether or not the connection has video.
		/// </summary>
		public bool HasVideo
		{
			get { return VideoStream != null; }
		}

		/// <summary>
		/// Indicates whether or not the connection has data.
		/// </summary>
		public bool HasData
		{
			get { return DataStream != null; }
		}

		/// <summary>
		/// Indicates whether or not audio is muted.
		/// </summary>
		public bool LocalAudioMuted
		{
			get { return AudioStream == null ? false : AudioStream.SendMuted; }
			// Setting this creates an audio stream when none exists, so just setting a mute flag
			// makes HasAudio true.
			private set
			{
				var audioStream = AudioStream;
				if (audioStream == null)
				{
					AudioStream = new MediaStreamInfo();
					audioStream = AudioStream;
				}
				audioStream.SendMuted = value;
			}
		}

		/// <summary>
		/// Indicates whether or not video is muted.
		/// </summary>
		public bool LocalVideoMuted
		{
			get { return VideoStream == null ? false : VideoStream.SendMuted; }
			private set
			{
				var videoStream = VideoStream;
				if (videoStream == null)
				{
					VideoStream = new MediaStreamInfo();
					videoStream = VideoStream;
				}
				videoStream.SendMuted = value;
			}
		}

		/// <summary>
		/// Indicates whether or not audio is disabled.
		/// </summary>
		public bool LocalAudioDisabled
		{
			get { return AudioStream == null ? false : AudioStream.SendDisabled; }
			private set
			{
				var audioStream = AudioStream;
				if (audioStream == null)
				{
					AudioStream = new MediaStreamInfo();
					audioStream = AudioStream;
				}
				audioStream.SendDisabled = value;
			}
		}

		/// <summary>
		/// Indicates whether or not video is disabled.
		/// </summary>
		public bool LocalVideoDisabled
		{
			get { return VideoStream == null ? false : VideoStream.SendDisabled; }
			private set
			{
				var videoStream = VideoStream;
				if (videoStream == null)
				{
					VideoStream = new MediaStreamInfo();
					videoStream = VideoStream;
				}
				videoStream.SendDisabled = value;
			}
		}

		/// <summary>
		/// Indicates whether or not remote audio is disabled.
		/// </summary>
		public bool RemoteAudioDisabled
		{
			get { return AudioStream == null ? false : AudioStream.ReceiveDisabled; }
			private set
			{
				var audioStream = AudioStream;
				if (audioStream == null)
				{
					AudioStream = new MediaStreamInfo();
					audioStream = AudioStream;
				}
				audioStream.ReceiveDisabled = value;
			}
		}

		/// <summary>
		/// Indicates whether or not remote video is disabled.
		/// </summary>
		public bool RemoteVideoDisabled
		{
			get { return VideoStream == null ? false : VideoStream.ReceiveDisabled; }
			private set
			{
				var videoStream = VideoStream;
				if (videoStream == null)
				{
					VideoStream = new MediaStreamInfo();
					videoStream = VideoStream;
				}
				videoStream.ReceiveDisabled = value;
			}
		}

		/// <summary>
		/// Gets the direction of the audio stream.
		/// </summary>
		public string AudioDirection
		{
			get
			{
				var audioStream = AudioStream;
				// A stream with no explicit direction reports "sendrecv"; a missing stream reports
				// null.
				return audioStream == null ? null : audioStream.Direction ?? "sendrecv";
			}
			private set
			{
				// A null direction removes the whole audio stream, not just its direction. The
				// constructors skip null directions so that they keep streams created by the mute
				// setters.
				if (value == null)
				{
					AudioStream = null;
					return;
				}

				var audioStream = AudioStream;
				if (audioStream == null)
				{
					audioStream = new MediaStreamInfo();
					AudioStream = audioStream;
				}
				audioStream.Direction = value;
			}
		}

		/// <summary>
		/// Gets the direction of the video stream.
		/// </summary>
		public string VideoDirection
		{
			get
			{
				var videoStream = VideoStream;
				return videoStream == null ? null : videoStream.Direction ?? "sendrecv";
			}
			private set
			{
				if (value == null)
				{
					VideoStream = null;
					return;
				}

				var videoStream = VideoStream;
				if (videoStream == null)
				{
					videoStream = new MediaStreamInfo();
					VideoStream = videoStream;
				}
				videoStream.Direction = value;
			}
		}

		/// <summary>
		/// Gets the direction of the data stream.
		/// </summary>
		public string DataDirection
		{
			get
			{
				var dataStream = DataStream;
				// Data direction is not stored. It is always "sendrecv" whenever a data stream
				// exists, and on set any non-null value only makes sure a stream exists.
				return dataStream == null ? null : "sendrecv";
			}
			private set
			{
				if (value == null)
				{
					DataStream = null;
					return;
				}

				var dataStream = DataStream;
				if (dataStream == null)
				{
					dataStream = new DataStreamInfo();
					DataStream = dataStream;
				}
			}
		}

		/// <summary>
		/// Gets the array of agreed upon audio formats, sorted by preference.
		///  </summary>
		public FormatInfo[] AudioFormats
		{
			// this is not perfect, since the array could not be in agreed upon order, but the set order,
			// but it's only for display and json serialization, so it's probably good enough
			get
			{
				var audioStream = AudioStream;
				if (audioStream == null)
				{
					return null;
				}

				// The formats are combined from send then receive, skipping any format that
				// IsEquivalent to one already listed. For example, send [A,B] and receive [B,C]
				// give [A,B,C], so the order follows the send list and not any negotiated
				// preference.
				var listFormats = new List<FormatInfo>();

				var sendFormats = audioStream.SendFormats;
				if (sendFormats != null)
				{
					foreach (var format in sendFormats)
					{
						var found = false;
						foreach (var listFormat in listFormats)
						{
							if (format.IsEquivalent(listFormat))
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							listFormats.Add(format);
						}
					}
				}

				var receiveFormats = audioStream.ReceiveFormats;
				if (receiveFormats != null)
				{
					foreach (var format in receiveFormats)
					{
						var found = false;
						foreach (var listFormat in listFormats)
						{
							if (format.IsEquivalent(listFormat))
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							listFormats.Add(format);
						}
					}
				}

				return listFormats.ToArray();
			}
			private set
			{
				var audioStream = AudioStream;
				if (audioStream == null)
				{
					AudioStream = new MediaStreamInfo();
					audioStream = AudioStream;
				}
				// One array is shared by both directions, so the getter's merge just returns it
				// with duplicates removed.
				audioStream.SendFormats = value;
				audioStream.ReceiveFormats = value;
			}
		}

		/// <summary>
		/// Gets the array of agreed upon video formats, sorted by preference.
		/// </summary>
		public FormatInfo[] VideoFormats
		{
			// this is not perfect, since the array could not be in agreed upon order, but the set order,
			// but it's only for display and json serialization, so it's probably good enough
			get
			{
				var videoStream = VideoStream;
				if (videoStream == null)
				{
					return null;
				}

				var listFormats = new List<FormatInfo>();

				var sendFormats = videoStream.SendFormats;
				if (sendFormats != null)
				{
					foreach (var format in sendFormats)
					{
						var found = false;
						foreach (var listFormat in listFormats)
						{
							if (format.IsEquivalent(listFormat))
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							listFormats.Add(format);
						}
					}
				}

				var receiveFormats = videoStream.ReceiveFormats;
				if (receiveFormats != null)
				{
					foreach (var format in receiveFormats)
					{
						var found = false;
						foreach (var listFormat in listFormats)
						{
							if (format.IsEquivalent(listFormat))
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							listFormats.Add(format);
						}
					}
				}

				return listFormats.ToArray();
			}
			private set
			{
				var videoStream = VideoStream;
				if (videoStream == null)
				{
					VideoStream = new MediaStreamInfo();
					videoStream = VideoStream;
				}
				videoStream.SendFormats = value;
				videoStream.ReceiveFormats = value;
			}
		}

		protected override void SerializeProperties(Dictionary<string, string> jsonObject)
		{
			base.SerializeProperties(jsonObject);
			if (ApplicationId != null)
				jsonObject["applicationId"] = JsonSerializer.SerializeString(ApplicationId);
			if (ChannelId != null)
				jsonObject["channelId"] = JsonSerializer.SerializeString(ChannelId);
			if (UserId != null)
				jsonObject["userId"] = JsonSerializer.SerializeString(UserId);
			if (UserAlias != null)
				jsonObject["userAlias"] = JsonSerializer.SerializeString(UserAlias);
			if (DeviceId != null)
				jsonObject["deviceId"] = JsonSerializer.SerializeString(DeviceId);
			if (DeviceAlias != null)
				jsonObject["deviceAlias"] = JsonSerializer.SerializeString(DeviceAlias);
			if (ClientId != null)
				jsonObject["clientId"] = JsonSerializer.SerializeString(ClientId);
			if (ClientRoles != null)
				jsonObject["clientRoles"] = JsonSerializer.SerializeStringArray(ClientRoles);
			if (ClientTag != null)
				jsonObject["clientTag"] = JsonSerializer.SerializeString(ClientTag);
			if (ExternalId != null)
				jsonObject["externalId"] = JsonSerializer.SerializeString(ExternalId);
			if (State != null)
				jsonObject["state"] = JsonSerializer.SerializeString(State);
			if (Tag != null)
				jsonObject["tag"] = JsonSerializer.SerializeString(Tag);
			if (Type != null)
				jsonObject["type"] = JsonSerializer.SerializeString(Type);
			// A false value is left out, so a missing "recording" key reads as false.
			if (Recording)
				jsonObject["recording"] = JsonSerializer.SerializeBoolean(Recording);
			if (Error != null)
				jsonObject["error"] = Error.ToJson(Error);
			if (MediaId != null)
				jsonObject["mediaId"] = JsonSerializer.SerializeString(MediaId);
			if (RemoteConnectionId != null)
				jsonObject["remoteConnectionId"] = JsonSerializer.SerializeString(RemoteConnectionId);
			if (RemoteMediaId != null)
				jsonObject["remoteMediaId"] = JsonSerializer.SerializeString(RemoteMediaId);
			if (AudioStreams != null)
				jsonObject["audioStreams"] = MediaStreamInfo.ToJsonArray(AudioStreams);
			if (VideoStreams != null)
				jsonObject["videoStreams"] = MediaStreamInfo.ToJsonArray(VideoStreams);
			if (DataStream != null)
				jsonObject["dataStream"] = DataStreamInfo.ToJson(DataStream);
			if (Transports != null)
				jsonObject["transports"] = TransportInfo.ToJsonArray(Transports);
			// These keys are derived from the stream arrays, which are also serialized above, so
			// they are kept only for older readers. PopulateInfo turns them off.
			if (SerializeLegacyProperties)
			{
				// all of these are getter/setter only so there's no need to explicitly handle the json
				if (LocalAudioMuted)
					jsonObject["localAudioMuted"] = JsonSerializer.SerializeBoolean(LocalAudioMuted);
				if (LocalVideoMuted)
					jsonObject["localVideoMuted"] = JsonSerializer.SerializeBoolean(LocalVideoMuted);
				if (AudioDirection != null)
					jsonObject["audioDirection"] = JsonSerializer.SerializeString(AudioDirection);
				if (VideoDirection != null)
					jsonObject["videoDirection"] = JsonSerializer.SerializeString(VideoDirection);
				if (DataDirection != null)
					jsonObject["dataDirection"] = JsonSerializer.SerializeString(DataDirection);
				if (AudioFormats != null)
					jsonObject["audioFormats"] = FormatInfo.ToJsonArray(AudioFormats);
				if (VideoFormats != null)
					jsonObject["videoFormats"] = FormatInfo.ToJsonArray(VideoFormats);
			}
		}

		protected override void DeserializeProperties(string key, string valueJson)
		{
			base.DeserializeProperties(key, valueJson);
			switch (key)
			{
				case "applicationId":
					ApplicationId = JsonSerializer.DeserializeString(valueJson);
					break;
				case "channelId":
					ChannelId = JsonSerializer.DeserializeString(valueJson);
					break;
				case "userId":
					UserId = JsonSerializer.DeserializeString(valueJson);
					break;
				case "userAlias":
					UserAlias = JsonSerializer.DeserializeString(valueJson);
					break;
				case "deviceId":
					DeviceId = JsonSerializer.DeserializeString(valueJson);
					break;
				case "deviceAlias":
					DeviceAlias = JsonSerializer.DeserializeString(valueJson);
					break;
				case "clientId":
					ClientId = JsonSerializer.DeserializeString(valueJson);
					break;
				case "clientRoles":
					ClientRoles = JsonSerializer.DeserializeStringArray(valueJson);
					break;
				case "clientTag":
					ClientTag = JsonSerializer.DeserializeString(valueJson);
					break;
				case "externalId":
					ExternalId = JsonSerializer.DeserializeString(valueJson);
					break;
				case "state":
					State = JsonSerializer.DeserializeString(valueJson);
					break;
				case "tag":
					Tag = JsonSerializer.DeserializeString(valueJson);
					break;
				case "type":
					Type = JsonSerializer.DeserializeString(valueJson);
					break;
				case "recording":
					// DeserializeBoolean returns a nullable, and .Value throws when the JSON value
					// is not a boolean. The same applies to the legacy mute flags below.
					Recording = JsonSerializer.DeserializeBoolean(valueJson).Value;
					break;
				case "error":
					Error = Error.FromJson(valueJson);
					break;
				case "mediaId":
					MediaId = JsonSerializer.DeserializeString(valueJson);
					break;
				case "remoteConnectionId":
					RemoteConnectionId = JsonSerializer.DeserializeString(valueJson);
					break;
				case "remoteMediaId":
					RemoteMediaId = JsonSerializer.DeserializeString(valueJson);
					break;
				case "audioStreams":
					AudioStreams = MediaStreamInfo.FromJsonArray(valueJson);
					break;
				case "videoStreams":
					VideoStreams = MediaStreamInfo.FromJsonArray(valueJson);
					break;
				case "dataStream":
					DataStream = DataStreamInfo.FromJson(valueJson);
					break;
				case "transports":
					Transports = TransportInfo.FromJsonArray(valueJson);
					break;
				case "localAudioMuted":
					// The legacy keys write through private setters into the streams. Depending on
					// key order, they can create a stream or replace the arrays read from
					// "audioStreams" and "videoStreams", and a null direction drops the stream
					// entirely.
					LocalAudioMuted = JsonSerializer.DeserializeBoolean(valueJson).Value;
					break;
				case "localVideoMuted":
					LocalVideoMuted = JsonSerializer.DeserializeBoolean(valueJson).Value;
					break;
				case "audioDirection":
					AudioDirection = JsonSerializer.DeserializeString(valueJson);
					break;
				case "videoDirection":
					VideoDirection = JsonSerializer.DeserializeString(valueJson);
					break;
				case "dataDirection":
					DataDirection = JsonSerializer.DeserializeString(valueJson);
					break;
				case "audioFormats":
					AudioFormats = FormatInfo.FromJsonArray(valueJson);
					break;
				case "videoFormats":
					VideoFormats = FormatInfo.FromJsonArray(valueJson);
					break;
			}
		}

		/// <summary>
		/// These ShouldSerialize methods follow the naming convention that reflection-based
		/// serializers use to leave members out. They mirror the SerializeLegacyProperties check
		/// above.
		/// </summary>
		public bool ShouldSerializeLocalAudioMuted()
		{
			return SerializeLegacyProperties;
		}

		public bool ShouldSerializeLocalVideoMuted()
		{
			return SerializeLegacyProperties;
		}

		public bool ShouldSerializeAudioDirection()
		{
			return SerializeLegacyProperties;
		}

		public bool ShouldSerializeVideoDirection()
		{
			return SerializeLegacyProperties;
		}

		public bool ShouldSerializeDataDirection()
		{
			return SerializeLegacyProperties;
		}

		public bool ShouldSerializeAudioFormats()
		{
			return SerializeLegacyProperties;
		}

		public bool ShouldSerializeVideoFormats()
		{
			return SerializeLegacyProperties;
		}

		/// <summary>
		/// Serialize the specified ConnectionInfo to JSON.
		/// </summary>
		public static string ToJson(ConnectionInfo connectionInfo)
		{
			return JsonSerializer.SerializeObject(connectionInfo, (info, dict) => info.SerializeProperties(dict));
		}

		/// <summary>
		/// Deserialize the specified JSON into a ConnectionInfo.
		/// </summary>
		public static ConnectionInfo FromJson(string connectionInfoJson)
		{
			return JsonSerializer.DeserializeObject<ConnectionInfo>(connectionInfoJson, () => new ConnectionInfo(), (info, key, value) => info.DeserializeProperties(key, value));
		}

		/// <summary>
		/// Serialize the specified array of connection infos to a JSON array.
		/// </summary>
		public static string ToJsonArray(ConnectionInfo[] connectionInfos)
		{
			return JsonSerializer.SerializeObjectArray(connectionInfos, ToJson);
		}

		/// <summary>
		/// Deserialize the specified JSON array into an array of connection infos.
		/// </summary>
		public static ConnectionInfo[] FromJsonArray(string connectionInfosJson)
		{
			var connectionInfos = JsonSerializer.DeserializeObjectArray<ConnectionInfo>(connectionInfosJson, FromJson);
			// A null JSON array gives back null, not an empty array.
			return connectionInfos == null ? null : connectionInfos.ToArray();
		}

		/// <summary>
		/// Indicates whether or not the connection info instance is semantically equivalent to the specified values.
		/// </summary>
		public bool IsEquivalent(string userId, string deviceId, string clientId, string id)
		{
			// Compares only the four ids, with ordinal string equality. Two nulls count as equal,
			// and aliases, tags and streams are ignored.
			return userId == UserId && deviceId == DeviceId && clientId == ClientId && id == Id;
		}

		/// <summary>
		/// Indicates whether or not the connection info instance is semantically equivalent to the specified connection info instance.
		/// </summary>
		public bool IsEquivalent(ConnectionInfo connectionInfo)
		{
			return connectionInfo != null && IsEquivalent(connectionInfo.UserId, connectionInfo.DeviceId, connectionInfo.ClientId, connectionInfo.Id);
		}

		/// <summary>
		/// Create a client info instance from a connection info instance.
		/// </summary>
		public ClientInfo CreateClientInfo()
		{
			return new ClientInfo(UserId, UserAlias, DeviceId, DeviceAlias, ClientId, ClientTag, ClientRoles);
		}

		private bool ShouldIncludeReport(string eventType)
		{
			// These are the only three event types that carry statistics. The strings must match
			// the event names exactly, with no case folding.
			return eventType == EventType.ConnectionStats || eventType == EventType.ConnectionClosed || eventType == EventType.ConnectionFailed;
		}

		private void ScrubTransport(TransportStats transportStats, TransportStats lastTransportStats)
		{
			// Every entry whose id matches is replaced by a new TransportInfo built from the
			// current and previous stats. A null transportStats or Transports array changes nothing.
			for (var i = 0; Transports != null && i < Transports.Length; i++)
			{
				var transportInfo = Transports[i];
				if (transportInfo != null && transportStats != null && transportInfo.Id == transportStats.Id)
				{
					Transports[i] = new TransportInfo(transportStats, lastTransportStats);
				}
			}
		}

		internal void PopulateInfo(ConnectionStats stats, ConnectionStats lastStats, string eventType)
		{
			// Cleared before the event filter, so any call to PopulateInfo drops the legacy keys
			// (localAudioMuted, audioDirection, audioFormats and so on) from later serialization,
			// even for event types that report nothing.
			SerializeLegacyProperties = false;

			if (ShouldIncludeReport(eventType))
			{
				if (AudioStreams != null)
				{
					var audioStreamsStats = stats.AudioStreams;
					if (audioStreamsStats != null)
					{
						var lastAudioStreamsStats = lastStats == null ? null : lastStats.AudioStreams;
						// Streams are paired by position, so only the shorter of the two arrays is
						// walked. With 3 stats entries and 2 audio streams, only indexes 0 and 1
						// are populated and the third stats entry is ignored.
						for (int i = 0; i < MathAssistant.Min(audioStreamsStats.Length, AudioStreams.Length); i++)
						{
							// The previous snapshot may be missing or shorter than the current
							// one; the stream then gets null as its baseline instead of an
							// out-of-range index.
							var lastAudioStreamStats = lastAudioStreamsStats != null && lastAudioStreamsStats.Length > i ? lastAudioStreamsStats[i] : null;
							AudioStreams[i].PopulateInfos(audioStreamsStats[i], lastAudioStreamStats);

							// since transport is already being populated at the connection info level,
							// we need to make sure to not double report transport on connection.stats
							ScrubTransport(audioStreamsStats[i].Transport, lastAudioStreamStats == null ? null : lastAudioStreamStats.Transport);

							// for the sake of lower bandwidth, we're not reporting some
							// of the duplicated data for each periodic event (connection.stats)
							if (eventType == EventType.ConnectionStats)
							{
								// On connection.stats these fields are cleared in place, so the
								// same instance no longer holds its id, formats or encodings. The
								// closed and failed events keep them in full.
								AudioStreams[i].Id = null;
								AudioStreams[i].SendDisabled = false;
								AudioStreams[i].ReceiveDisabled = false;
								AudioStreams[i].SendFormats = null;
								AudioStreams[i].ReceiveFormats = null;
								AudioStreams[i].SendEncodings = null;
								AudioStreams[i].ReceiveEncodings = null;
							}
						}
					}
				}

				if (VideoStreams != null)
				{
					var videoStreamsStats = stats.VideoStreams;
					if (videoStreamsStats != null)
					{
						var lastVideoStreamsStats = lastStats == null ? null : lastStats.VideoStreams;
						for (int i = 0; i < MathAssistant.Min(videoStreamsStats.Length, VideoStreams.Length); i++)
						{
							var lastVideoStreamStats = lastVideoStreamsStats != null && lastVideoStreamsStats.Length > i ? lastVideoStreamsStats[i] : null;
							VideoStreams[i].PopulateInfos(videoStreamsStats[i], lastVideoStreamStats);

							// since transport is already being populated at the connection info level,
							// we need to make sure to not double report transport on connection.stats
							ScrubTransport(videoStreamsStats[i].Transport, lastVideoStreamStats == null ? null : lastVideoStreamStats.Transport);

							// for the sake of lower bandwidth, we're not reporting some
							// of the duplicated data for each periodic event (connection.stats)
							if (eventType == EventType.ConnectionStats)
							{
								VideoStreams[i].Id = null;
								VideoStreams[i].SendDisabled = false;
								VideoStreams[i].ReceiveDisabled = false;
								VideoStreams[i].SendFormats = null;
								VideoStreams[i].ReceiveFormats = null;
								VideoStreams[i].SendEncodings = null;
								VideoStreams[i].ReceiveEncodings = null;
							}
						}
					}
				}

				if (DataStream != null)
				{
					var dataStreamStats = stats.DataStream;
					if (dataStreamStats != null)
					{
						var lastDataStreamStats = lastStats == null ? null : lastStats.DataStream;
						// Unlike the media streams, the data stream gets the event type and
						// decides for itself what to include.
						DataStream.PopulateInfos(dataStreamStats, lastDataStreamStats, eventType);

						// since transport is already being populated at the connection info level,
						// we need to make sure to not double report transport on connection.stats
						ScrubTransport(dataStreamStats.Transport, lastDataStreamStats == null ? null : lastDataStreamStats.Transport);

						// for the sake of lower bandwidth, we're not reporting some
						// of the duplicated data for each periodic event (connection.stats)
						if (eventType == EventType.ConnectionStats)
						{
							DataStream.Id = null;
						}
					}
				}
			}
		}
	}
}
