using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VALMEBEX.LiveSwitch.Sdp {
	/// <summary>
	/// A media section: the m= line, then its i=, c=, b=, k= and a= lines. Lines not modelled
	/// (i=, b=, k=) are kept as text and written back in their places.
	/// </summary>
	public class MediaDescription {
		private readonly List<string> _Lines = new List<string>();
		private readonly List<Attribute> _MediaAttributes = new List<Attribute>();

		public MediaDescription(Media media) {
			Media = media;
		}

		public Media Media { get; private set; }

		public ConnectionData ConnectionData { get; private set; }

		/// <summary>
		/// A copy, so the caller may add and remove while walking it.
		/// </summary>
		public Attribute[] MediaAttributes {
			get { return _MediaAttributes.ToArray(); }
		}

		public void AddMediaAttribute(Attribute attribute) {
			_MediaAttributes.Add(attribute);
		}

		public bool RemoveMediaAttribute(Attribute attribute) {
			return _MediaAttributes.Remove(attribute);
		}

		/// <summary>
		/// From this section's direction attribute; Unset when it has none.
		/// </summary>
		public StreamDirection StreamDirection {
			get {
				var attribute = Find<DirectionAttribute>();
				return attribute == null ? StreamDirection.Unset : attribute.StreamDirection;
			}
		}

		/// <summary>
		/// True only with "a=muted:true". Setting replaces any muted attribute; unmuted leaves none.
		/// </summary>
		public bool IsMuted {
			get { return _MediaAttributes.Any(a => a is MutedAttribute && a.Value == "true"); }
			set {
				_MediaAttributes.RemoveAll(a => a is MutedAttribute);
				if (value) {
					_MediaAttributes.Add(new MutedAttribute(true));
				}
			}
		}

		public Sctp.PortAttribute SctpPortAttribute {
			get { return Find<Sctp.PortAttribute>(); }
		}

		public Sctp.MapAttribute SctpMapAttribute {
			get { return Find<Sctp.MapAttribute>(); }
		}

		public Sctp.MaxMessageSizeAttribute SctpMaxMessageSizeAttribute {
			get { return Find<Sctp.MaxMessageSizeAttribute>(); }
		}

		public PacketTimeAttribute GetPacketTimeAttribute() {
			return Find<PacketTimeAttribute>();
		}

		/// <summary>
		/// The rtpmap for a format: name compared ignoring case (RFC 4855), clock rate, and
		/// encoding parameters (null or "" matching an rtpmap that writes none).
		/// </summary>
		public Rtp.MapAttribute GetRtpMapAttribute(string name, int clockRate, string parameters) {
			return _MediaAttributes.OfType<Rtp.MapAttribute>().FirstOrDefault(a =>
				string.Equals(a.FormatName, name, System.StringComparison.OrdinalIgnoreCase) && a.ClockRate == clockRate &&
				(string.IsNullOrEmpty(parameters) ? string.IsNullOrEmpty(a.FormatParameters) : a.FormatParameters == parameters));
		}

		/// <summary>
		/// Sets one parameter in the fmtp of a payload type, adding the fmtp when there is none.
		/// </summary>
		public void SetFormatParameterValue(int payloadType, string name, string value) {
			var format = payloadType.ToString();
			var attribute = _MediaAttributes.OfType<FormatParametersAttribute>().FirstOrDefault(a => a.Format == format);
			if (attribute == null) {
				attribute = new FormatParametersAttribute(format);
				_MediaAttributes.Add(attribute);
			}
			attribute.SetParameterValue(name, value);
		}

		private T Find<T>() where T : Attribute {
			return _MediaAttributes.OfType<T>().FirstOrDefault();
		}

		internal void AddLine(string line) {
			if (line[0] == 'c') {
				ConnectionData = ConnectionData.Parse(line.Substring(2));
			} else if (line[0] == 'a') {
				_MediaAttributes.Add(Attribute.Parse(line.Substring(2)));
			} else {
				_Lines.Add(line);
			}
		}

		/// <summary>
		/// The section's lines, each ending in CRLF.
		/// </summary>
		public override string ToString() {
			var sb = new StringBuilder();
			Message.WriteLine(sb, Media);
			Message.WriteLines(sb, _Lines, t => t == 'i');
			Message.WriteLine(sb, ConnectionData);
			Message.WriteLines(sb, _Lines, t => t != 'i');
			foreach (var attribute in _MediaAttributes) {
				Message.WriteLine(sb, attribute);
			}
			return sb.ToString();
		}
	}
}
