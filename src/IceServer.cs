/*
 * Holds one ICE server entry, its URL list and credentials, and turns it to and from a JSON object
 * with "urls", "username" and "credential" keys. JsonSerializer does the writing and reading; the
 * array methods apply the single-object ones to each element.
 */
namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A STUN or TURN server a connection may use, with its credentials. The stand-in wire
	/// contacts none: the servers are kept and reported.
	/// </summary>
	public class IceServer {
		public string[] Urls { get; set; }

		public string Username { get; set; }

		public string Password { get; set; }

		public string Url {
			get { return Utility.FirstOrDefault(Urls); }
		}

		public bool IsEquivalent(IceServer server) {
			// URL arrays are compared in their serialized form, so order matters: ["a","b"] and
			// ["b","a"] differ. Two null arrays both give "null" and match.
			return server != null && JsonSerializer.SerializeStringArray(Urls) == JsonSerializer.SerializeStringArray(server.Urls) && Username == server.Username && Password == server.Password;
		}

		public static string ToJson(IceServer iceServer) {
			return JsonSerializer.SerializeObject(iceServer, (server, jsonObject) => {
				jsonObject["urls"] = JsonSerializer.SerializeStringArray(server.Urls);
				// Null credentials are left out of the object rather than written as JSON null.
				if (server.Username != null) {
					jsonObject["username"] = JsonSerializer.SerializeString(server.Username);
				}
				if (server.Password != null) {
					jsonObject["credential"] = JsonSerializer.SerializeString(server.Password);
				}
			});
		}

		/// <summary>
		/// "urls" may be one string or an array of them.
		/// </summary>
		public static IceServer FromJson(string iceServerJson) {
			return JsonSerializer.DeserializeObject(iceServerJson, () => new IceServer(), (server, key, valueJson) => {
				switch (key) {
					case "urls":
					case "url":
						// "url" is read like "urls". A raw value starting with "[" is read as an
						// array; any other value is wrapped, so "stun:x" becomes a one-element
						// array. If both keys appear, the later one wins. Other keys are ignored.
						server.Urls = valueJson.StartsWith("[") ? JsonSerializer.DeserializeStringArray(valueJson) : new[] { JsonSerializer.DeserializeString(valueJson) };
						break;
					case "username":
						server.Username = JsonSerializer.DeserializeString(valueJson);
						break;
					case "credential":
						server.Password = JsonSerializer.DeserializeString(valueJson);
						break;
				}
			});
		}

		public static string ToJsonArray(IceServer[] iceServers) {
			return JsonSerializer.SerializeObjectArray(iceServers, ToJson);
		}

		public static IceServer[] FromJsonArray(string iceServersJson) {
			var iceServers = JsonSerializer.DeserializeObjectArray(iceServersJson, FromJson);
			// JSON null gives a null array, not an empty one.
			return iceServers == null ? null : iceServers.ToArray();
		}
	}
}
