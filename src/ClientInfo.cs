/*
 * ClientInfo describes one client: its user, device and client IDs, aliases, tag, roles and
 * region, plus the host machine's details. SerializeProperties and DeserializeProperties extend
 * the base Info ones, and the static JSON methods call these overrides. Deflate cuts a client down
 * to its three IDs and Inflate puts back the alias, tag and role data. IsEquivalent compares
 * clients by exactly those three IDs, so a deflated copy still matches its full original.
 */
using System;
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary />
	public class ClientInfo : Info {
		/// <summary />
		public string Version { get; set; }
		/// <summary />
		public string ApplicationId { get; set; }
		/// <summary />
		public string UserId { get; set; }
		/// <summary />
		public string UserAlias { get; set; }
		/// <summary />
		public string DeviceId { get; set; }
		/// <summary />
		public string DeviceAlias { get; set; }
		/// <summary />
		public string ExternalId { get; set; }
		/// <summary />
		public string Tag { get; set; }
		/// <summary />
		public string Region { get; set; }
		/// <summary />
		public string[] Roles { get; set; }
		/// <summary />
		public string SourceLanguage { get; set; }
		/// <summary />
		public string MachineName { get; set; }
		/// <summary />
		public int CoreCount { get; set; }
		/// <summary />
		public long PhysicalMemory { get; set; }
		/// <summary />
		public string OperatingSystem { get; set; }
		/// <summary />
		public string OperatingSystemVersion { get; set; }
		/// <summary />
		public string Architecture { get; set; }

		/// <summary />
		public ClientInfo() : base() {
		}

		/// <summary />
		public ClientInfo(string userId, string deviceId, string id) : this(userId, null, deviceId, null, id, null, null) {
		}

		/// <summary />
		public ClientInfo(string userId, string userAlias, string deviceId, string deviceAlias, string id, string tag, string[] roles) : this(userId, userAlias, deviceId, deviceAlias, id, tag, roles, null) {
		}

		/// <summary />
		public ClientInfo(string userId, string userAlias, string deviceId, string deviceAlias, string id, string tag, string[] roles, string region) : base() {
			// The two shorter constructors end here. Any argument they do not take stays null.
			UserId = userId;
			UserAlias = userAlias;
			DeviceId = deviceId;
			DeviceAlias = deviceAlias;
			Id = id;
			Tag = tag;
			Roles = roles;
			Region = region;
		}

		/// <summary />
		internal void Inflate(string userAlias, string deviceAlias, string tag, string[] roles) {
			// Region, the machine details and the IDs are not touched here. Only the four
			// descriptive fields Deflate drops are restored.
			UserAlias = userAlias;
			DeviceAlias = deviceAlias;
			Tag = tag;
			Roles = roles;
		}

		/// <summary />
		internal ClientInfo Deflate() {
			// The copy keeps only the three fields IsEquivalent compares, so
			// original.IsEquivalent(original.Deflate()) is true.
			return new ClientInfo() {
				UserId = UserId,
				DeviceId = DeviceId,
				Id = Id
			};
		}

		/// <summary />
		public string ToJson() {
			return ToJson(this);
		}

		/// <summary />
		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			if (Version != null) {
				jsonObject["version"] = JsonSerializer.SerializeString(Version);
			}
			if (ApplicationId != null) {
				jsonObject["applicationId"] = JsonSerializer.SerializeString(ApplicationId);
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
			if (ExternalId != null) {
				jsonObject["externalId"] = JsonSerializer.SerializeString(ExternalId);
			}
			if (Tag != null) {
				jsonObject["tag"] = JsonSerializer.SerializeString(Tag);
			}
			if (Region != null) {
				jsonObject["region"] = JsonSerializer.SerializeString(Region);
			}
			if (Roles != null) {
				jsonObject["roles"] = JsonSerializer.SerializeStringArray(Roles);
			}
			if (SourceLanguage != null) {
				jsonObject["sourceLanguage"] = JsonSerializer.SerializeString(SourceLanguage);
			}
			if (MachineName != null) {
				jsonObject["machineName"] = JsonSerializer.SerializeString(MachineName);
			}
			// A zero count or memory size is left out, and a missing key leaves the default 0. For
			// example, a CoreCount of 0 comes back as 0.
			if (CoreCount != 0) {
				jsonObject["coreCount"] = JsonSerializer.SerializeInteger(CoreCount);
			}
			if (PhysicalMemory != 0) {
				jsonObject["physicalMemory"] = JsonSerializer.SerializeLong(PhysicalMemory);
			}
			if (OperatingSystem != null) {
				jsonObject["operatingSystem"] = JsonSerializer.SerializeString(OperatingSystem);
			}
			if (OperatingSystemVersion != null) {
				jsonObject["operatingSystemVersion"] = JsonSerializer.SerializeString(OperatingSystemVersion);
			}
			if (Architecture != null) {
				jsonObject["architecture"] = JsonSerializer.SerializeString(Architecture);
			}
		}

		/// <summary />
		protected override void DeserializeProperties(string key, string valueJson) {
			// Each case returns once matched. Id has no case here because it is declared in the
			// base class, which sees the key first.
			base.DeserializeProperties(key, valueJson);
			switch (key) {
				case "applicationId":
					ApplicationId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "userId":
					UserId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "deviceAlias":
					DeviceAlias = JsonSerializer.DeserializeString(valueJson);
					return;
				case "deviceId":
					DeviceId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "physicalMemory":
					// .Value throws if the deserializer yields no number. A numeric key with no
					// value therefore fails the parse instead of leaving 0.
					PhysicalMemory = (JsonSerializer.DeserializeLong(valueJson)).Value;
					return;
				case "machineName":
					MachineName = JsonSerializer.DeserializeString(valueJson);
					return;
				case "coreCount":
					CoreCount = (JsonSerializer.DeserializeInteger(valueJson)).Value;
					return;
				case "version":
					Version = JsonSerializer.DeserializeString(valueJson);
					return;
				case "externalId":
					ExternalId = JsonSerializer.DeserializeString(valueJson);
					return;
				case "operatingSystemVersion":
					OperatingSystemVersion = JsonSerializer.DeserializeString(valueJson);
					return;
				case "region":
					Region = JsonSerializer.DeserializeString(valueJson);
					return;
				case "architecture":
					Architecture = JsonSerializer.DeserializeString(valueJson);
					return;
				case "tag":
					Tag = JsonSerializer.DeserializeString(valueJson);
					return;
				case "userAlias":
					UserAlias = JsonSerializer.DeserializeString(valueJson);
					return;
				case "operatingSystem":
					OperatingSystem = JsonSerializer.DeserializeString(valueJson);
					return;
				case "roles":
					Roles = JsonSerializer.DeserializeStringArray(valueJson);
					return;
				case "sourceLanguage":
					SourceLanguage = JsonSerializer.DeserializeString(valueJson);
					return;
			}
		}

		/// <summary />
		public static string ToJson(ClientInfo clientInfo) {
			return JsonSerializer.SerializeObject(clientInfo, (info, dict) => info.SerializeProperties(dict));
		}

		/// <summary />
		public static ClientInfo FromJson(string clientInfoJson) {
			return JsonSerializer.DeserializeObject(clientInfoJson, () => new ClientInfo(), (info, key, value) => info.DeserializeProperties(key, value));
		}

		/// <summary />
		public static string ToJsonArray(ClientInfo[] clientInfos) {
			return JsonSerializer.SerializeObjectArray(clientInfos, ToJson);
		}

		/// <summary />
		public static ClientInfo[] FromJsonArray(string clientInfosJson) {
			var collection = JsonSerializer.DeserializeObjectArray(clientInfosJson, (obj) => {
				return FromJson(obj);
			});
			if (collection == null) {
				return null;
			}
			return collection.ToArray();
		}

		/// <summary />
		public bool IsEquivalent(string userId, string deviceId, string id) {
			// Strings are compared with ==, which is ordinal and case-sensitive. Two nulls count
			// as equal, and aliases, tag and roles are ignored. For example, ("u1","d1","c1")
			// matches a client with those IDs whatever its alias.
			return userId == UserId && deviceId == DeviceId && id == Id;
		}

		/// <summary />
		public bool IsEquivalent(ClientInfo clientInfo) {
			return clientInfo != null && IsEquivalent(clientInfo.UserId, clientInfo.DeviceId, clientInfo.Id);
		}

		/// <summary />
		public bool IsEquivalent(ConnectionInfo connectionInfo) {
			// A connection's ClientId is compared with this client's Id. The user and device IDs
			// are compared directly.
			return connectionInfo != null && IsEquivalent(connectionInfo.UserId, connectionInfo.DeviceId, connectionInfo.ClientId);
		}

	}
}
