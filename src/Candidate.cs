/*
 * Represents one ICE candidate and converts it between the SDP candidate attribute, that
 * attribute's text, and the JSON object a page exchanges. ToJson goes through ToAttribute and
 * ToString. FromJson parses the line back through FromAttribute, then adds the media id and index,
 * which the attribute does not carry.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// An ICE candidate: a transport address of one side, as an "a=candidate" line states it,
	/// with the media section it belongs to. Its JSON is the form a page hands on:
	/// {"candidate":"candidate:...","sdpMid":"0","sdpMLineIndex":0}.
	/// </summary>
	public class Candidate {
		public string Foundation { get; set; }

		public int ComponentId { get; set; } = 1;

		public string Protocol { get; set; } = "udp";

		public long Priority { get; set; }

		public string IPAddress { get; set; }

		public int Port { get; set; }

		public CandidateType Type { get; set; }

		public string SdpMediaId { get; set; }

		public int SdpMediaIndex { get; set; }

		/// <summary>
		/// The RFC 8445 (5.1.2.1) priority: 2^24 type preference + 2^8 local preference + 256 -
		/// component id.
		/// </summary>
		public static long CalculatePriority(CandidateType type, int localPreference, int componentId) {
			// Type preferences are host 126, peer-reflexive 110, server-reflexive 100 and relayed
			// 0. Example: host, local preference 65535, component 1 gives 2113929216 + 16776960 +
			// 255 = 2130706431.
			var typePreference = type == CandidateType.Host ? 126 : type == CandidateType.PeerReflexive ? 110 : type == CandidateType.ServerReflexive ? 100 : 0;
			return ((long)typePreference << 24) + ((long)localPreference << 8) + 256 - componentId;
		}

		internal Sdp.Ice.CandidateAttribute ToAttribute() {
			return new Sdp.Ice.CandidateAttribute(Foundation, ComponentId, Protocol, Priority, IPAddress, Port, TypeName(Type));
		}

		internal static Candidate FromAttribute(Sdp.Ice.CandidateAttribute attribute) {
			var type = CandidateType.Host;
			// The attribute's type name is compared with each enum value's name; a name that
			// matches none leaves the type as Host.
			foreach (CandidateType t in System.Enum.GetValues(typeof(CandidateType))) {
				if (TypeName(t) == attribute.CandidateType) {
					type = t;
				}
			}
			// SdpMediaId and SdpMediaIndex stay unset here; FromJson fills them in.
			return new Candidate {
				Foundation = attribute.Foundation,
				ComponentId = attribute.ComponentId,
				Protocol = attribute.Protocol,
				Priority = attribute.Priority,
				IPAddress = attribute.ConnectionAddress,
				Port = attribute.Port,
				Type = type
			};
		}

		private static string TypeName(CandidateType type) {
			return type == CandidateType.ServerReflexive ? "srflx" : type == CandidateType.PeerReflexive ? "prflx" : type == CandidateType.Relayed ? "relay" : "host";
		}

		public override string ToString() {
			return ToAttribute().ToString();
		}

		public string ToJson() {
			return ToJson(this);
		}

		public static string ToJson(Candidate candidate) {
			return JsonSerializer.SerializeObject(candidate, (c, jsonObject) => {
				// Substring(2) drops the "a=" of the attribute line, so the value starts with
				// "candidate:".
				jsonObject["candidate"] = JsonSerializer.SerializeString(c.ToString().Substring(2));
				if (c.SdpMediaId != null) {
					jsonObject["sdpMid"] = JsonSerializer.SerializeString(c.SdpMediaId);
				}
				jsonObject["sdpMLineIndex"] = JsonSerializer.SerializeInteger(c.SdpMediaIndex);
			});
		}

		public static Candidate FromJson(string candidateJson) {
			string line = null, mid = null;
			var index = 0;
			// Raw values are collected first, then each known key is decoded.
			var found = JsonSerializer.DeserializeObject(candidateJson, () => new Dictionary<string, string>(), (d, key, valueJson) => d[key] = valueJson);
			if (found == null) {
				return null;
			}
			foreach (var pair in found) {
				if (pair.Key == "candidate") {
					line = JsonSerializer.DeserializeString(pair.Value);
				} else if (pair.Key == "sdpMid") {
					mid = JsonSerializer.DeserializeString(pair.Value);
				} else if (pair.Key == "sdpMLineIndex") {
					index = JsonSerializer.DeserializeInteger(pair.Value).Value;
				}
			}
			// The parsed attribute is cast to a candidate attribute, so the line must be a
			// candidate line.
			var candidate = FromAttribute((Sdp.Ice.CandidateAttribute)Sdp.Attribute.Parse(line));
			candidate.SdpMediaId = mid;
			candidate.SdpMediaIndex = index;
			return candidate;
		}
	}
}
