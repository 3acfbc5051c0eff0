/*
 * Represents one signalling message as a flat set of optional string identifiers, a payload and a
 * timestamp, and converts it to and from JSON. Static Create methods build each message kind
 * through the internal constructor, which stamps the type and the build's API version. Clone and
 * FromJson use the private constructor instead, so those two values come from the source. Every
 * property setter passes the old and new values through an Update helper that clears the cached
 * JSON when the value differs, and ToJson rebuilds that cache on demand. PropertiesToJson and
 * PropertyFromJson hold the key mapping in both directions, so a new property needs a field, a
 * property and an entry in both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// The JSON hooks PropertiesToJson and PropertyFromJson are virtual, so a derived type can add
	/// its own keys by overriding them and calling the base versions to keep the keys handled here.
	/// </summary>
	public class Message : Dynamic {
		/// <summary>
		/// Each backing field is written only through its property setter. The setter hands the old
		/// and new values to an Update helper, which drops _Json when they differ and returns the
		/// new value to store.
		/// </summary>
		private long _Timestamp;
		private string _TransactionId;
		private string _MediaServerId;
		private string _PreferredMediaServerId;
		private string _ApiServiceId;
		private string _ConnectorId;
		private string _ApplicationId;
		private string _ChannelId;
		private ChannelReport[] _ChannelReports;
		private string _UserId;
		private string _UserAlias;
		private string _DeviceId;
		private string _DeviceAlias;
		private string _ClientId;
		private string _ClientTag;
		private string[] _ClientRoles;
		private string _ConnectionId;
		private string _ConnectionTag;
		private string _ConnectionType;
		private string _MediaId;
		private string _Token;
		private string _Type;
		private string _Payload;
		private string _RemoteUserId;
		private string _RemoteDeviceId;
		private string _RemoteClientId;
		private string _RemoteConnectionId;
		private string _RemoteMediaId;
		private string _Region;
		private string _ApiVersion;
		/// <summary>
		/// Holds the last result of the instance ToJson(); null means it must be rebuilt. Only
		/// ToJson() fills it, and the Update helpers are the only code here that set it back to
		/// null.
		/// </summary>
		private string _Json;
		public long Timestamp {
			get {
				return _Timestamp;
			}
			set {
				// Zero is both the default and the value treated as absent: PropertiesToJson
				// writes no timestamp key when it is 0, so a parsed message without that key also
				// reads 0.
				_Timestamp = UpdateLong(_Timestamp, value);
			}
		}
		public string TransactionId {
			get {
				return _TransactionId;
			}
			set {
				_TransactionId = UpdateString(_TransactionId, value);
			}
		}
		public string MediaServerId {
			get {
				return _MediaServerId;
			}
			set {
				_MediaServerId = UpdateString(_MediaServerId, value);
			}
		}
		public string PreferredMediaServerId {
			get {
				return _PreferredMediaServerId;
			}
			set {
				_PreferredMediaServerId = UpdateString(_PreferredMediaServerId, value);
			}
		}
		public string ApiServiceId {
			get {
				return _ApiServiceId;
			}
			set {
				_ApiServiceId = UpdateString(_ApiServiceId, value);
			}
		}
		public string ConnectorId {
			get {
				return _ConnectorId;
			}
			set {
				_ConnectorId = UpdateString(_ConnectorId, value);
			}
		}
		public string ApplicationId {
			get {
				return _ApplicationId;
			}
			set {
				_ApplicationId = UpdateString(_ApplicationId, value);
			}
		}
		public string ChannelId {
			get {
				return _ChannelId;
			}
			set {
				_ChannelId = UpdateString(_ChannelId, value);
			}
		}
		public ChannelReport[] ChannelReports {
			get {
				return _ChannelReports;
			}
			set {
				// Arrays are compared element by element with IsEquivalent, so assigning an
				// equivalent but different array keeps the cached JSON.
				_ChannelReports = UpdateChannelReportArray(_ChannelReports, value);
			}
		}
		public string UserId {
			get {
				return _UserId;
			}
			set {
				_UserId = UpdateString(_UserId, value);
			}
		}
		public string UserAlias {
			get {
				return _UserAlias;
			}
			set {
				_UserAlias = UpdateString(_UserAlias, value);
			}
		}
		public string DeviceId {
			get {
				return _DeviceId;
			}
			set {
				_DeviceId = UpdateString(_DeviceId, value);
			}
		}
		public string DeviceAlias {
			get {
				return _DeviceAlias;
			}
			set {
				_DeviceAlias = UpdateString(_DeviceAlias, value);
			}
		}
		public string ClientId {
			get {
				return _ClientId;
			}
			set {
				_ClientId = UpdateString(_ClientId, value);
			}
		}
		public string ClientTag {
			get {
				return _ClientTag;
			}
			set {
				_ClientTag = UpdateString(_ClientTag, value);
			}
		}
		public string[] ClientRoles {
			get {
				return _ClientRoles;
			}
			set {
				// Only assignment through this setter clears the cached JSON. Editing elements of
				// the array returned by the getter does not reach UpdateStringArray, so assign a
				// new array to change the roles.
				_ClientRoles = UpdateStringArray(_ClientRoles, value);
			}
		}
		public string ConnectionId {
			get {
				return _ConnectionId;
			}
			set {
				_ConnectionId = UpdateString(_ConnectionId, value);
			}
		}
		public string ConnectionTag {
			get {
				return _ConnectionTag;
			}
			set {
				_ConnectionTag = UpdateString(_ConnectionTag, value);
			}
		}
		public string ConnectionType {
			get {
				return _ConnectionType;
			}
			set {
				_ConnectionType = UpdateString(_ConnectionType, value);
			}
		}
		public string MediaId {
			get {
				return _MediaId;
			}
			set {
				_MediaId = UpdateString(_MediaId, value);
			}
		}
		public string Token {
			get {
				return _Token;
			}
			set {
				_Token = UpdateString(_Token, value);
			}
		}
		public string Type {
			get {
				return _Type;
			}
			set {
				_Type = UpdateString(_Type, value);
			}
		}
		public string Payload {
			get {
				return _Payload;
			}
			set {
				// Several factories store text that is itself JSON here, such as event info,
				// candidates, offers and request arrays. PropertiesToJson still encodes the
				// payload as a JSON string, so it travels as an escaped string inside the message.
				_Payload = UpdateString(_Payload, value);
			}
		}
		public string RemoteUserId {
			get {
				return _RemoteUserId;
			}
			set {
				_RemoteUserId = UpdateString(_RemoteUserId, value);
			}
		}
		public string RemoteDeviceId {
			get {
				return _RemoteDeviceId;
			}
			set {
				_RemoteDeviceId = UpdateString(_RemoteDeviceId, value);
			}
		}
		public string RemoteClientId {
			get {
				return _RemoteClientId;
			}
			set {
				_RemoteClientId = UpdateString(_RemoteClientId, value);
			}
		}
		public string RemoteConnectionId {
			get {
				return _RemoteConnectionId;
			}
			set {
				_RemoteConnectionId = UpdateString(_RemoteConnectionId, value);
			}
		}
		public string RemoteMediaId {
			get {
				return _RemoteMediaId;
			}
			set {
				_RemoteMediaId = UpdateString(_RemoteMediaId, value);
			}
		}
		public string Region {
			get {
				return _Region;
			}
			set {
				_Region = UpdateString(_Region, value);
			}
		}
		public string ApiVersion {
			get {
				return _ApiVersion;
			}
			// Private, so it is set only by the internal constructor from Build.Version, by
			// PropertyFromJson, and by the initializer inside Clone.
			private set {
				_ApiVersion = UpdateString(_ApiVersion, value);
			}
		}
		/// <summary>
		/// Used by every Create factory. It sets Type first and then stamps ApiVersion with the
		/// running build's version, so each newly created message carries both before any other
		/// property is set.
		/// </summary>
		internal Message(string type) {
			Type = type;
			ApiVersion = Build.Version;
		}
		/// <summary>
		/// Leaves every field at its default, including Type and ApiVersion. Clone and FromJson use
		/// it so that those values are copied or parsed rather than taken from Build.Version.
		/// </summary>
		private Message() {
		}
		/// <summary>
		/// Builds the copy with the private constructor and an object initializer, so ApiVersion
		/// keeps the source's value. The new instance starts with an empty cache and builds its
		/// JSON on its first ToJson call.
		/// </summary>
		public Message Clone() {
			// ClientRoles is copied into a fresh array so that replacing an element in one
			// message's array cannot change the other's. The strings themselves are shared, which
			// is enough because strings are immutable. A null array stays null.
			string[] thisClientRoles = ClientRoles;
			string[] thatClientRoles = null;
			if (thisClientRoles != null) {
				thatClientRoles = new string[thisClientRoles.Length];
				for (var i = 0; i < thatClientRoles.Length; i++) {
					thatClientRoles[i] = thisClientRoles[i];
				}
			}
			return new Message() {
				ApiVersion = ApiVersion,
				ApplicationId = ApplicationId,
				ChannelId = ChannelId,
				ClientId = ClientId,
				ClientTag = ClientTag,
				ClientRoles = thatClientRoles,
				ConnectionId = ConnectionId,
				ConnectionTag = ConnectionTag,
				ConnectionType = ConnectionType,
				ConnectorId = ConnectorId,
				DeviceAlias = DeviceAlias,
				DeviceId = DeviceId,
				Timestamp = Timestamp,
				MediaServerId = MediaServerId,
				PreferredMediaServerId = PreferredMediaServerId,
				MediaId = MediaId,
				Payload = Payload,
				RemoteClientId = RemoteClientId,
				RemoteConnectionId = RemoteConnectionId,
				RemoteDeviceId = RemoteDeviceId,
				RemoteMediaId = RemoteMediaId,
				RemoteUserId = RemoteUserId,
				Region = Region,
				Token = Token,
				Type = Type,
				UserAlias = UserAlias,
				UserId = UserId
			};
		}
		/// <summary>
		/// The event JSON is stored as given, without the extra string encoding that
		/// CreateMessageMessage applies.
		/// </summary>
		public static Message CreateEventMessage(string eventInfoJson) {
			return new Message(MessageType.Event) {
				Payload = eventInfoJson
			};
		}
		public static Message CreateUnregisterMessage() {
			return new Message(MessageType.Unregister);
		}
		/// <summary>
		/// With a null channelReports argument this produces the same JSON as the parameterless
		/// overload, because PropertiesToJson omits null arrays.
		/// </summary>
		public static Message CreateUnregisterMessage(ChannelReport[] channelReports) {
			return new Message(MessageType.Unregister) {
				ChannelReports = channelReports
			};
		}
		public static Message CreateCandidateMessage(string candidateJson) {
			return new Message(MessageType.Candidate) {
				Payload = candidateJson
			};
		}
		public static Message CreateCloseMessage() {
			return new Message(MessageType.Close);
		}
		/// <summary>
		/// The protocol is stored in Payload unencoded, and the target user goes into RemoteUserId.
		/// CreateCancelInviteMessage fills the same two fields under a different type.
		/// </summary>
		public static Message CreateInviteMessage(string userId, string protocol) {
			return new Message(MessageType.Invite) {
				RemoteUserId = userId,
				Payload = protocol
			};
		}
		public static Message CreateCancelInviteMessage(string userId, string protocol) {
			return new Message(MessageType.CancelInvite) {
				RemoteUserId = userId,
				Payload = protocol
			};
		}
		/// <summary>
		/// Every argument maps to the property of the same name. Null arguments stay null and are
		/// left out of the JSON, and the clientRoles array is stored by reference rather than
		/// copied.
		/// </summary>
		public static Message CreateRegisterMessage(string applicationId, string userId, string userAlias, string deviceId, string deviceAlias, string clientId, string clientTag, string[] clientRoles, string region, string token) {
			return new Message(MessageType.Register) {
				ApplicationId = applicationId,
				UserId = userId,
				UserAlias = userAlias,
				DeviceId = deviceId,
				DeviceAlias = deviceAlias,
				ClientId = clientId,
				ClientTag = clientTag,
				ClientRoles = clientRoles,
				Region = region,
				Token = token
			};
		}
		public static Message CreateJoinMessage(string channelId, string token) {
			return new Message(MessageType.Join) {
				ChannelId = channelId,
				Token = token
			};
		}
		/// <summary>
		/// A null report leaves ChannelReports null, so no channelReports key is written. Any other
		/// report is wrapped in a one-element array, because the field is always an array.
		/// </summary>
		public static Message CreateLeaveMessage(string channelId, ChannelReport channelReport) {
			var message = new Message(MessageType.Leave);
			message.ChannelId = channelId;
			message.ChannelReports = channelReport == null ? null : new ChannelReport[] { channelReport };
			return message;
		}
		public static Message CreateIceServersMessage() {
			return new Message(MessageType.IceServers);
		}
		/// <summary>
		/// The type is fully qualified because inside this class the simple name ConnectionType
		/// binds to the string property, not to the type that holds the Mcu, Sfu and Peer values.
		/// </summary>
		public static Message CreateMcuOfferMessage(string tag, string offerJson) {
			return new Message(MessageType.Offer) {
				ConnectionType = VALMEBEX.LiveSwitch.ConnectionType.Mcu,
				ConnectionTag = tag,
				Payload = offerJson
			};
		}
		public static Message CreateSfuOfferMessage(string tag, string offerJson) {
			return new Message(MessageType.Offer) {
				ConnectionType = VALMEBEX.LiveSwitch.ConnectionType.Sfu,
				ConnectionTag = tag,
				Payload = offerJson
			};
		}
		/// <summary>
		/// This SFU offer names its remote party by user, device, client and connection ids. The
		/// overload below names it by a single remote media id instead.
		/// </summary>
		public static Message CreateSfuOfferMessage(string tag, string offerJson, string remoteUserId, string remoteDeviceId, string remoteClientId, string remoteConnectionId) {
			return new Message(MessageType.Offer) {
				ConnectionType = VALMEBEX.LiveSwitch.ConnectionType.Sfu,
				ConnectionTag = tag,
				Payload = offerJson,
				RemoteUserId = remoteUserId,
				RemoteDeviceId = remoteDeviceId,
				RemoteClientId = remoteClientId,
				RemoteConnectionId = remoteConnectionId
			};
		}
		public static Message CreateSfuOfferMessage(string tag, string offerJson, string remoteMediaId) {
			return new Message(MessageType.Offer) {
				ConnectionType = VALMEBEX.LiveSwitch.ConnectionType.Sfu,
				ConnectionTag = tag,
				Payload = offerJson,
				RemoteMediaId = remoteMediaId
			};
		}
		public static Message CreatePeerOfferMessage(string tag, string offerJson, string remoteUserId, string remoteDeviceId, string remoteClientId) {
			return new Message(MessageType.Offer) {
				ConnectionType = VALMEBEX.LiveSwitch.ConnectionType.Peer,
				ConnectionTag = tag,
				Payload = offerJson,
				RemoteUserId = remoteUserId,
				RemoteDeviceId = remoteDeviceId,
				RemoteClientId = remoteClientId
			};
		}
		public static Message CreatePeerAnswerMessage(string tag, string answerJson, string remoteUserId, string remoteDeviceId, string remoteClientId) {
			return new Message(MessageType.Answer) {
				ConnectionType = VALMEBEX.LiveSwitch.ConnectionType.Peer,
				ConnectionTag = tag,
				Payload = answerJson,
				RemoteUserId = remoteUserId,
				RemoteDeviceId = remoteDeviceId,
				RemoteClientId = remoteClientId
			};
		}
		/// <summary>
		/// A reject carries no tag or payload, only the connection type and the four ids of the
		/// remote party.
		/// </summary>
		public static Message CreatePeerRejectMessage(string remoteUserId, string remoteDeviceId, string remoteClientId, string remoteConnectionId) {
			return new Message(MessageType.Reject) {
				ConnectionType = VALMEBEX.LiveSwitch.ConnectionType.Peer,
				RemoteUserId = remoteUserId,
				RemoteDeviceId = remoteDeviceId,
				RemoteClientId = remoteClientId,
				RemoteConnectionId = remoteConnectionId
			};
		}
		/// <summary>
		/// This carries the same candidate payload as CreateCandidateMessage, plus the user, device
		/// and client ids of the remote peer it is meant for.
		/// </summary>
		public static Message CreatePeerCandidateMessage(string candidateJson, string remoteUserId, string remoteDeviceId, string remoteClientId) {
			return new Message(MessageType.Candidate) {
				Payload = candidateJson,
				RemoteUserId = remoteUserId,
				RemoteDeviceId = remoteDeviceId,
				RemoteClientId = remoteClientId
			};
		}
		public static Message CreatePeerCloseMessage(string remoteUserId, string remoteDeviceId, string remoteClientId) {
			return new Message(MessageType.Close) {
				RemoteUserId = remoteUserId,
				RemoteDeviceId = remoteDeviceId,
				RemoteClientId = remoteClientId
			};
		}
		/// <summary>
		/// Each overload in this chain adds one more target id and passes null for the rest, ending
		/// in the four-argument version. Null targets are left out of the JSON because
		/// PropertiesToJson skips null values.
		/// </summary>
		public static Message CreateMessageMessage(string message) {
			return CreateMessageMessage(message, null);
		}
		public static Message CreateMessageMessage(string message, string remoteUserId) {
			return CreateMessageMessage(message, remoteUserId, null);
		}
		public static Message CreateMessageMessage(string message, string remoteUserId, string remoteDeviceId) {
			return CreateMessageMessage(message, remoteUserId, remoteDeviceId, null);
		}
		public static Message CreateMessageMessage(string message, string remoteUserId, string remoteDeviceId, string remoteClientId) {
			// The text is encoded as a JSON string here and then encoded again by
			// PropertiesToJson, so the receiver must decode the payload twice to get the original
			// text back.
			return new Message(MessageType.Message) {
				Payload = JsonSerializer.SerializeString(message),
				RemoteUserId = remoteUserId,
				RemoteDeviceId = remoteDeviceId,
				RemoteClientId = remoteClientId
			};
		}
		public static Message CreateUpdateMessage(string configJson, string remoteUserId, string remoteDeviceId, string remoteClientId) {
			return new Message(MessageType.Update) {
				Payload = configJson,
				RemoteUserId = remoteUserId,
				RemoteDeviceId = remoteDeviceId,
				RemoteClientId = remoteClientId
			};
		}
		/// <summary>
		/// This overload passes null for all three remote ids, so the JSON names no remote user,
		/// device or client.
		/// </summary>
		public static Message CreateUpdateMessage(string configJson) {
			return CreateUpdateMessage(configJson, null, null, null);
		}
		public static Message CreateErrorMessage(string error) {
			// Like CreateMessageMessage, the error text is JSON-encoded before it is stored, so it
			// is encoded twice in the final message.
			return new Message(MessageType.Error) {
				Payload = JsonSerializer.SerializeString(error)
			};
		}
		public static Message CreateErrorMessage(string error, string remoteUserId, string remoteDeviceId, string remoteClientId) {
			return new Message(MessageType.Error) {
				Payload = JsonSerializer.SerializeString(error),
				RemoteUserId = remoteUserId,
				RemoteDeviceId = remoteDeviceId,
				RemoteClientId = remoteClientId
			};
		}
		public static Message CreateKeyFrameRequestMessage(long[] synchronizationSources) {
			// The synchronization sources are serialized into a JSON array of numbers, which
			// becomes the payload string.
			return new Message(MessageType.KeyFrameRequest) {
				Payload = JsonSerializer.SerializeLongArray(synchronizationSources)
			};
		}
		public static Message CreateBitrateRequestMessage(BitrateRequest bitrateRequest) {
			// A single request is wrapped in a one-element array, so the payload always has the
			// array form produced by ToJsonArray.
			return CreateBitrateRequestMessage(new BitrateRequest[] { bitrateRequest });
		}
		public static Message CreateBitrateRequestMessage(BitrateRequest[] bitrateRequests) {
			return new Message(MessageType.BitrateRequest) {
				Payload = BitrateRequest.ToJsonArray(bitrateRequests)
			};
		}
		public static Message CreateBitrateNotificationMessage(BitrateNotification bitrateNotification) {
			// A single notification is wrapped in a one-element array, just as the single bitrate
			// request is above.
			return CreateBitrateNotificationMessage(new BitrateNotification[] { bitrateNotification });
		}
		public static Message CreateBitrateNotificationMessage(BitrateNotification[] bitrateNotifications) {
			return new Message(MessageType.BitrateNotification) {
				Payload = BitrateNotification.ToJsonArray(bitrateNotifications)
			};
		}
		public static Message CreateDtmfTonesMessage(Dtmf.Tone[] dtmfTones) {
			return new Message(MessageType.DtmfTones) {
				Payload = Dtmf.Tone.ToJsonArray(dtmfTones)
			};
		}
		/// <summary>
		/// The client to kick is stored in RemoteClientId, and the ClientId property is not set.
		/// </summary>
		public static Message CreateKickMessage(string channelId, string clientId) {
			return new Message(MessageType.Kick) {
				ChannelId = channelId,
				RemoteClientId = clientId
			};
		}
		/// <summary>
		/// The first call serializes and stores the result, and later calls return the stored
		/// string until a setter sees a changed value. For example, setting ChannelId to its
		/// current value keeps the cache, but a different value clears it and the next call
		/// serializes again.
		/// </summary>
		public string ToJson() {
			if (_Json == null) {
				_Json = ToJson(this);
			}
			return _Json;
		}
		/// <summary>
		/// For strings, != compares contents, so assigning an equal string from another source
		/// keeps the cache.
		/// </summary>
		private string UpdateString(string oldValue, string newValue) {
			if (oldValue != newValue) {
				_Json = null;
			}
			return newValue;
		}
		/// <summary>
		/// Both parameters are typed object, so != here compares references: an equal but separate
		/// instance still clears the cache.
		/// </summary>
		private object UpdateObject(object oldValue, object newValue) {
			if (oldValue != newValue) {
				_Json = null;
			}
			return newValue;
		}
		private long UpdateLong(long oldValue, long newValue) {
			if (oldValue != newValue) {
				_Json = null;
			}
			return newValue;
		}
		/// <summary>
		/// The cache is cleared only when the difference is larger than 10 to the power of minus
		/// precision. With precision 2 the limit is 0.01: changing 1.000 to 1.005 keeps the cache,
		/// while changing it to 1.02 clears it. The new value is stored in both cases, so a kept
		/// cache can still hold the older value.
		/// </summary>
		private double? UpdateNullableDouble(double? oldValue, double? newValue, int precision) {
			if (!oldValue.HasValue && !newValue.HasValue) {
				return newValue;
			} else if (!oldValue.HasValue && newValue.HasValue || oldValue.HasValue && !newValue.HasValue) {
				_Json = null;
			} else if (MathAssistant.Abs(oldValue.Value - newValue.Value) > MathAssistant.Pow(10.0, -1 * precision)) {
				_Json = null;
			}
			return newValue;
		}
		/// <summary>
		/// Null to null keeps the cache. A change between null and non-null, or a change in length
		/// such as ["a"] to ["a","b"], clears it. Equal lengths fall through to the
		/// element-by-element comparison.
		/// </summary>
		private string[] UpdateStringArray(string[] oldValue, string[] newValue) {
			if (oldValue == null && newValue == null) {
				return newValue;
			} else if(oldValue == null && newValue != null || oldValue != null && newValue == null) {
				_Json = null;
			} else if(oldValue.Length != newValue.Length) {
				_Json = null;
			} else {
				for (var i = 0; i < oldValue.Length; i++) {
					// A null element on either side clears the cache, even when both elements are
					// null. Otherwise the strings are compared by value, and the loop stops at the
					// first mismatch.
					if (oldValue[i] == null || newValue[i] == null || oldValue[i] != newValue[i]) {
						_Json = null;
						break;
					}
				}
			}
			return newValue;
		}
		private ChannelReport[] UpdateChannelReportArray(ChannelReport[] oldValue, ChannelReport[] newValue) {
			if (oldValue == null && newValue == null) {
				return newValue;
			} else if (oldValue == null && newValue != null || oldValue != null && newValue == null) {
				_Json = null;
			} else if (oldValue.Length != newValue.Length) {
				_Json = null;
			} else {
				for (var i = 0; i < oldValue.Length; i++) {
					// The same rules apply as in UpdateStringArray, except that elements are
					// compared with IsEquivalent instead of string equality.
					if (oldValue[i] == null || newValue[i] == null || !oldValue[i].IsEquivalent(newValue[i])) {
						_Json = null;
						break;
					}
				}
			}
			return newValue;
		}
		/// <summary>
		/// This static form serializes on every call and neither reads nor fills the instance
		/// cache. JsonSerializer.SerializeObject calls the delegate to fill the key-to-JSON
		/// dictionary through the virtual PropertiesToJson.
		/// </summary>
		public static string ToJson(Message message) {
			return JsonSerializer.SerializeObject(message, delegate(Message m, Dictionary<string, string> jsonObject) {
				m.PropertiesToJson(jsonObject);
			});
		}
		public static Message FromJson(string messageJson) {
			// The factory uses the private constructor so that "type" and "apiVersion" come only
			// from the JSON. Keys that the reader does not know are ignored by the switch in
			// PropertyFromJson.
			return JsonSerializer.DeserializeObject<Message>(messageJson, delegate() {
					return new Message();
				}, delegate(Message message, string name, string valueJson) {
				// Each name and raw JSON value pair is handed to PropertyFromJson, so parsed
				// values pass through the normal setters.
				message.PropertyFromJson(name, valueJson);
			});
		}
		/// <summary>
		/// Each value put into the dictionary is already JSON text, produced by the matching
		/// serializer. Null properties are skipped entirely rather than written as null.
		/// </summary>
		protected internal virtual void PropertiesToJson(Dictionary<string, string> jsonObject) {
			if (TransactionId != null) {
				jsonObject["transactionId"] = JsonSerializer.SerializeString(TransactionId);
			}
			if (ApiServiceId != null) {
				jsonObject["apiServiceId"] = JsonSerializer.SerializeString(ApiServiceId);
			}
			if (MediaServerId != null) {
				jsonObject["mediaServerId"] = JsonSerializer.SerializeString(MediaServerId);
			}
			if (PreferredMediaServerId != null) {
				jsonObject["preferredMediaServerId"] = JsonSerializer.SerializeString(PreferredMediaServerId);
			}
			if (ConnectorId != null) {
				jsonObject["connectorId"] = JsonSerializer.SerializeString(ConnectorId);
			}
			if (ApplicationId != null) {
				jsonObject["applicationId"] = JsonSerializer.SerializeString(ApplicationId);
			}
			if (ChannelId != null) {
				jsonObject["channelId"] = JsonSerializer.SerializeString(ChannelId);
			}
			if (ChannelReports != null) {
				jsonObject["channelReports"] = ChannelReport.ToJsonArray(ChannelReports);
			}
			if (UserId != null) {
				jsonObject["userId"] = JsonSerializer.SerializeString(UserId);
			}
			if (UserAlias != null) {
				jsonObject["userAlias"] = JsonSerializer.SerializeString(UserAlias);
			}
			if (DeviceId != null) {
				jsonObject["deviceId"] = JsonSerializer.SerializeString(DeviceId);
			}
			if (DeviceAlias != null) {
				jsonObject["deviceAlias"] = JsonSerializer.SerializeString(DeviceAlias);
			}
			if (ClientId != null) {
				jsonObject["clientId"] = JsonSerializer.SerializeString(ClientId);
			}
			if (ClientTag != null) {
				jsonObject["clientTag"] = JsonSerializer.SerializeString(ClientTag);
			}
			if (ClientRoles != null) {
				jsonObject["clientRoles"] = JsonSerializer.SerializeStringArray(ClientRoles);
			}
			if (ConnectionId != null) {
				jsonObject["connectionId"] = JsonSerializer.SerializeString(ConnectionId);
			}
			if (ConnectionTag != null) {
				jsonObject["connectionTag"] = JsonSerializer.SerializeString(ConnectionTag);
			}
			if (ConnectionType != null) {
				jsonObject["connectionType"] = JsonSerializer.SerializeString(ConnectionType);
			}
			if (MediaId != null) {
				jsonObject["mediaId"] = JsonSerializer.SerializeString(MediaId);
			}
			if (Token != null) {
				jsonObject["token"] = JsonSerializer.SerializeString(Token);
			}
			if (Type != null) {
				jsonObject["type"] = JsonSerializer.SerializeString(Type);
			}
			if (Payload != null) {
				jsonObject["payload"] = JsonSerializer.SerializeString(Payload);
			}
			if (RemoteUserId != null) {
				jsonObject["remoteUserId"] = JsonSerializer.SerializeString(RemoteUserId);
			}
			if (RemoteDeviceId != null) {
				jsonObject["remoteDeviceId"] = JsonSerializer.SerializeString(RemoteDeviceId);
			}
			if (RemoteClientId != null) {
				jsonObject["remoteClientId"] = JsonSerializer.SerializeString(RemoteClientId);
			}
			if (RemoteConnectionId != null) {
				jsonObject["remoteConnectionId"] = JsonSerializer.SerializeString(RemoteConnectionId);
			}
			if (RemoteMediaId != null) {
				jsonObject["remoteMediaId"] = JsonSerializer.SerializeString(RemoteMediaId);
			}
			if (Region != null) {
				jsonObject["region"] = JsonSerializer.SerializeString(Region);
			}
			if (ApiVersion != null) {
				jsonObject["apiVersion"] = JsonSerializer.SerializeString(ApiVersion);
			}
			// A timestamp of 0 is omitted, matching the default of the field.
			if (Timestamp != 0) {
				jsonObject["timestamp"] = JsonSerializer.SerializeLong(Timestamp);
			}
		}
		/// <summary>
		/// If a key appears twice, the later value wins because each case simply assigns. Strings
		/// are decoded with DeserializeString, the two arrays with their own array readers, and the
		/// timestamp as a long.
		/// </summary>
		protected internal virtual void PropertyFromJson(string name, string valueJson) {
			switch (name) {
				case "transactionId":
					TransactionId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "apiServiceId":
					ApiServiceId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "mediaServerId":
					MediaServerId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "preferredMediaServerId":
					PreferredMediaServerId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "connectorId":
					ConnectorId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "applicationId":
					ApplicationId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "channelId":
					ChannelId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "channelReports":
					ChannelReports = ChannelReport.FromJsonArray(valueJson);
					return;
				case "userId":
					UserId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "userAlias":
					UserAlias = JsonSerializer.DeserializeString(valueJson);
					return;
				case "deviceId":
					DeviceId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "deviceAlias":
					DeviceAlias = JsonSerializer.DeserializeString(valueJson);
					return;
				case "clientId":
					ClientId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "clientTag":
					ClientTag = JsonSerializer.DeserializeString(valueJson);
					return;
				case "clientRoles":
					ClientRoles = JsonSerializer.DeserializeStringArray(valueJson);
					return;
				case "connectionId":
					ConnectionId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "connectionTag":
					ConnectionTag = JsonSerializer.DeserializeString(valueJson);
					return;
				case "connectionType":
					ConnectionType = JsonSerializer.DeserializeString(valueJson);
					return;
				case "mediaId":
					MediaId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "token":
					Token = JsonSerializer.DeserializeString(valueJson);
					return;
				case "type":
					Type = JsonSerializer.DeserializeString(valueJson);
					return;
				case "payload":
					Payload = JsonSerializer.DeserializeString(valueJson);
					return;
				case "remoteUserId":
					RemoteUserId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "remoteDeviceId":
					RemoteDeviceId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "remoteClientId":
					RemoteClientId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "remoteConnectionId":
					RemoteConnectionId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "remoteMediaId":
					RemoteMediaId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "region":
					Region = JsonSerializer.DeserializeString(valueJson);
					return;
				case "apiVersion":
					ApiVersion = JsonSerializer.DeserializeString(valueJson);
					return;
				case "timestamp":
					// DeserializeLong returns a nullable long, and its Value is taken directly.
					Timestamp = JsonSerializer.DeserializeLong(valueJson).Value;
					return;
			}
		}
		public static string ToJsonArray(Message[] messages) {
			// The method group binds to the static ToJson(Message), so each element is serialized
			// fresh without using its cached JSON.
			return JsonSerializer.SerializeObjectArray(messages, Message.ToJson);
		}
		public static Message[] FromJsonArray(string messagesJson) {
			// Each element is parsed with FromJson. A null list from the serializer gives a null
			// result rather than an empty array.
			var list = JsonSerializer.DeserializeObjectArray(messagesJson, Message.FromJson);
			return list == null ? null : list.ToArray();
		}
	}
}
