/*
 * Moves a session description between its object form and JSON. ToJson writes the type word and
 * the SDP text, and FromJson collects those two keys and parses the SDP text back into a message.
 */
namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// An offer or an answer: its type and its SDP message. Its JSON is the form a page hands on:
	/// {"type":"offer","sdp":"v=0\r\n..."}.
	/// </summary>
	public class SessionDescription {
		public SessionDescription(SessionDescriptionType type, Sdp.Message sdpMessage) {
			Type = type;
			SdpMessage = sdpMessage;
		}

		public SessionDescriptionType Type { get; private set; }

		public Sdp.Message SdpMessage { get; private set; }

		public bool IsOffer {
			get { return Type == SessionDescriptionType.Offer; }
		}

		public string ToJson() {
			return ToJson(this);
		}

		public static string ToJson(SessionDescription sessionDescription) {
			return JsonSerializer.SerializeObject(sessionDescription, (sd, jsonObject) => {
				// Any type other than Offer is written as "answer".
				jsonObject["type"] = JsonSerializer.SerializeString(sd.IsOffer ? "offer" : "answer");
				jsonObject["sdp"] = JsonSerializer.SerializeString(sd.SdpMessage.ToString());
			});
		}

		public static SessionDescription FromJson(string sessionDescriptionJson) {
			string type = null, sdp = null;
			// The new object only marks that a JSON object was read. The values land in the
			// captured locals, and other keys are ignored.
			var found = JsonSerializer.DeserializeObject(sessionDescriptionJson, () => new object(), (o, key, valueJson) => {
				if (key == "type") {
					type = JsonSerializer.DeserializeString(valueJson);
				} else if (key == "sdp") {
					sdp = JsonSerializer.DeserializeString(valueJson);
				}
			});
			// A null result from the deserializer gives null. Otherwise any type but exactly
			// "offer", a missing one included, becomes Answer, and the sdp text goes to
			// Sdp.Message.Parse as found.
			return found == null ? null : new SessionDescription(type == "offer" ? SessionDescriptionType.Offer : SessionDescriptionType.Answer, Sdp.Message.Parse(sdp));
		}
	}
}
