/*
 * ChannelClaim describes one channel a client may use: which features are turned off, which
 * senders it may receive audio, video or data from, whether it can update or kick, and an action
 * that defaults to "join". ToJson turns a claim into a JSON object and FromJson builds one back
 * from it. A boolean is written only when true and a missing key leaves false, so unset flags make
 * the round trip unchanged. The array helpers apply the same two methods to each element.
 */
using System;

namespace VALMEBEX.LiveSwitch {
	/// <summary />
	public class ChannelClaim {
		/// <summary />
		public string Id { get; set; }
		/// <summary />
		[Obsolete]
		public bool Broadcast { get; set; }
		/// <summary />
		public bool DisableSendMessage { get; set; }
		/// <summary />
		public bool DisablePeer { get; set; }
		/// <summary />
		public bool DisableSfu { get; set; }
		/// <summary />
		public bool DisableMcu { get; set; }
		/// <summary />
		public bool DisableSendAudio { get; set; }
		/// <summary />
		public bool DisableSendVideo { get; set; }
		/// <summary />
		public bool DisableSendData { get; set; }
		/// <summary />
		public bool DisableRemoteClientEvents { get; set; }
		/// <summary />
		public string[] AudioReceiveWhitelist { get; set; }
		/// <summary />
		public string[] VideoReceiveWhitelist { get; set; }
		/// <summary />
		public string[] DataReceiveWhitelist { get; set; }
		/// <summary />
		public string Action { get; set; }
		/// <summary />
		public bool CanUpdate { get; set; }
		/// <summary />
		public bool CanKick { get; set; }

		/// <summary>
		/// The private constructor is the one FromJson uses. Every claim therefore starts with
		/// Action "join", which stays unless the JSON carries an "action" key.
		/// </summary>
		ChannelClaim() {
			Action = "join";
		}

		/// <summary />
		public ChannelClaim(string id) : this() {
			// Only null is rejected, and it throws a plain Exception. An empty string is accepted
			// as an ID.
			if (id == null) {
				throw new Exception("Channel ID must not be null.");
			}
			// Id is checked only here. FromJson goes through the private constructor, so a JSON
			// object with no "id" key gives a claim whose Id is null.
			Id = id;
		}

		/// <summary />
		public string ToJson() {
			return ToJson(this);
		}

		/// <summary />
		public static string ToJson(ChannelClaim channelClaim) {
			return JsonSerializer.SerializeObject(channelClaim, (obj, jsonObject) => {
				// "id" is the one key written with no condition. Every other entry depends on a
				// flag being true or a value being non-null.
				jsonObject["id"] = JsonSerializer.SerializeString(channelClaim.Id);
				// A flag set to false is left out of the JSON. That matches FromJson, where a
				// missing key keeps the default false.
				if (channelClaim.DisableSendMessage) {
					jsonObject["disableSendMessage"] = (JsonSerializer.SerializeBoolean(channelClaim.DisableSendMessage));
				}
				if (channelClaim.DisablePeer) {
					jsonObject["disablePeer"] = (JsonSerializer.SerializeBoolean(channelClaim.DisablePeer));
				}
				if (channelClaim.DisableSfu) {
					jsonObject["disableSfu"] = (JsonSerializer.SerializeBoolean(channelClaim.DisableSfu));
				}
				if (channelClaim.DisableMcu) {
					jsonObject["disableMcu"] = (JsonSerializer.SerializeBoolean(channelClaim.DisableMcu));
				}
				if (channelClaim.DisableSendAudio) {
					jsonObject["disableSendAudio"] = (JsonSerializer.SerializeBoolean(channelClaim.DisableSendAudio));
				}
				if (channelClaim.DisableSendVideo) {
					jsonObject["disableSendVideo"] = (JsonSerializer.SerializeBoolean(channelClaim.DisableSendVideo));
				}
				if (channelClaim.DisableSendData) {
					jsonObject["disableSendData"] = (JsonSerializer.SerializeBoolean(channelClaim.DisableSendData));
				}
				if (channelClaim.DisableRemoteClientEvents) {
					jsonObject["disableRemoteClientEvents"] = (JsonSerializer.SerializeBoolean(channelClaim.DisableRemoteClientEvents));
				}
				// An empty array is still written. Only a null whitelist is left out, so null and
				// empty stay different after a round trip.
				if (obj.AudioReceiveWhitelist != null) {
					jsonObject["audioReceiveWhitelist"] = JsonSerializer.SerializeStringArray(obj.AudioReceiveWhitelist);
				}
				if (obj.VideoReceiveWhitelist != null) {
					jsonObject["videoReceiveWhitelist"] = JsonSerializer.SerializeStringArray(obj.VideoReceiveWhitelist);
				}
				if (obj.DataReceiveWhitelist != null) {
					jsonObject["dataReceiveWhitelist"] = JsonSerializer.SerializeStringArray(obj.DataReceiveWhitelist);
				}
				// Action is normally "join" from the constructor, so it is written unless a caller
				// set it to null.
				if (obj.Action != null) {
					jsonObject["action"] = JsonSerializer.SerializeString(obj.Action);
				}
				if (obj.CanKick) {
					jsonObject["canKick"] = JsonSerializer.SerializeBoolean(obj.CanKick);
				}
				if (obj.CanUpdate) {
					jsonObject["canUpdate"] = JsonSerializer.SerializeBoolean(obj.CanUpdate);
				}
			});
		}

		/// <summary />
		public static ChannelClaim FromJson(string channelClaimJson) {
			// The switch has no default, so unknown keys are ignored. Broadcast has no case here
			// and is not written by ToJson, so it never travels in JSON.
			return JsonSerializer.DeserializeObject(channelClaimJson, () => new ChannelClaim(), (obj, key, valueJson) => {
				switch (key) {
					case "id":
						obj.Id = JsonSerializer.DeserializeString(valueJson);
						break;
					case "disableSendMessage":
						// .Value on an empty nullable throws InvalidOperationException. A boolean
						// key that yields no value therefore stops the whole parse rather than
						// leaving the flag false.
						obj.DisableSendMessage = (JsonSerializer.DeserializeBoolean(valueJson)).Value;
						break;
					case "disablePeer":
						obj.DisablePeer = (JsonSerializer.DeserializeBoolean(valueJson)).Value;
						break;
					case "disableMcu":
						obj.DisableMcu = (JsonSerializer.DeserializeBoolean(valueJson)).Value;
						break;
					case "disableSfu":
						obj.DisableSfu = (JsonSerializer.DeserializeBoolean(valueJson)).Value;
						break;
					case "disableSendAudio":
						obj.DisableSendAudio = (JsonSerializer.DeserializeBoolean(valueJson)).Value;
						break;
					case "disableSendVideo":
						obj.DisableSendVideo = (JsonSerializer.DeserializeBoolean(valueJson)).Value;
						break;
					case "disableSendData":
						obj.DisableSendData = (JsonSerializer.DeserializeBoolean(valueJson)).Value;
						break;
					case "disableRemoteClientEvents":
						obj.DisableRemoteClientEvents = (JsonSerializer.DeserializeBoolean(valueJson)).Value;
						break;
					case "audioReceiveWhitelist":
						obj.AudioReceiveWhitelist = JsonSerializer.DeserializeStringArray(valueJson);
						break;
					case "videoReceiveWhitelist":
						obj.VideoReceiveWhitelist = JsonSerializer.DeserializeStringArray(valueJson);
						break;
					case "dataReceiveWhitelist":
						obj.DataReceiveWhitelist = JsonSerializer.DeserializeStringArray(valueJson);
						break;
					case "action":
						obj.Action = JsonSerializer.DeserializeString(valueJson);
						break;
					case "canKick":
						obj.CanKick = (JsonSerializer.DeserializeBoolean(valueJson)).Value;
						break;
					case "canUpdate":
						obj.CanUpdate = (JsonSerializer.DeserializeBoolean(valueJson)).Value;
						break;
				}
			});
		}

		/// <summary />
		public static string ToJsonArray(ChannelClaim[] channelClaims) {
			return JsonSerializer.SerializeObjectArray(channelClaims, ToJson);
		}

		/// <summary />
		public static ChannelClaim[] FromJsonArray(string channelClaimsJson) {
			var collection = JsonSerializer.DeserializeObjectArray(channelClaimsJson, (obj) => {
				return FromJson(obj);
			});
			// A null result is passed on as null. Only a real collection is turned into an array.
			if (collection == null) {
				return null;
			}
			return collection.ToArray();
		}

	}
}
