using System;
using System.Linq;

namespace VALMEBEX.LiveSwitch.Sdp {
	/// <summary>
	/// An SDP attribute line, "a=name" or "a=name:value". Parsing picks the kind by name; a name
	/// not modelled here gives a GenericAttribute that writes back as it was read.
	/// </summary>
	public abstract class Attribute {
		private static readonly (AttributeType Type, string Name, Func<string, Attribute> Parse)[] _Kinds = {
			(AttributeType.MutedAttribute, "muted", MutedAttribute.FromAttributeValue),
			(AttributeType.DirectionAttribute, "sendrecv", v => new DirectionAttribute(StreamDirection.SendReceive)),
			(AttributeType.DirectionAttribute, "sendonly", v => new DirectionAttribute(StreamDirection.SendOnly)),
			(AttributeType.DirectionAttribute, "recvonly", v => new DirectionAttribute(StreamDirection.ReceiveOnly)),
			(AttributeType.DirectionAttribute, "inactive", v => new DirectionAttribute(StreamDirection.Inactive)),
			(AttributeType.RtpMapAttribute, "rtpmap", Rtp.MapAttribute.FromAttributeValue),
			(AttributeType.FormatParametersAttribute, "fmtp", FormatParametersAttribute.FromAttributeValue),
			(AttributeType.PacketTimeAttribute, "ptime", PacketTimeAttribute.FromAttributeValue),
			(AttributeType.RtcpAttribute, "rtcp", Rtcp.Attribute.FromAttributeValue),
			(AttributeType.IceCandidateAttribute, "candidate", Ice.CandidateAttribute.FromAttributeValue),
			(AttributeType.IceFingerprintAttribute, "fingerprint", Ice.FingerprintAttribute.FromAttributeValue),
			(AttributeType.CryptoAttribute, "crypto", CryptoAttribute.FromAttributeValue),
			(AttributeType.SctpMapAttribute, "sctpmap", Sctp.MapAttribute.FromAttributeValue),
			(AttributeType.SctpPortAttribute, "sctp-port", Sctp.PortAttribute.FromAttributeValue),
			(AttributeType.SctpMaxMessageSizeAttribute, "max-message-size", Sctp.MaxMessageSizeAttribute.FromAttributeValue)
		};

		public AttributeType AttributeType { get; protected set; }

		/// <summary>
		/// How the attribute behaves when media sections share a transport (RFC 8859).
		/// </summary>
		public AttributeCategory MultiplexingCategory { get; protected set; }

		/// <summary>
		/// The text after the colon, or null for an attribute written without one.
		/// </summary>
		protected abstract string GetAttributeValue();

		protected virtual string GetAttributeName() {
			return _Kinds.First(k => k.Type == AttributeType).Name;
		}

		internal string Value {
			get { return GetAttributeValue(); }
		}

		public override string ToString() {
			var value = GetAttributeValue();
			return "a=" + GetAttributeName() + (value == null ? "" : ":" + value);
		}

		/// <summary>
		/// Parses the text after "a=". Example: "ptime:20" gives a PacketTimeAttribute of 20.
		/// </summary>
		public static Attribute Parse(string text) {
			var colon = text.IndexOf(':');
			var name = colon < 0 ? text : text.Substring(0, colon);
			var value = colon < 0 ? null : text.Substring(colon + 1);
			foreach (var kind in _Kinds) {
				if (kind.Name == name) {
					return kind.Parse(value);
				}
			}
			return new GenericAttribute(name, value);
		}
	}
}
