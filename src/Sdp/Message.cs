using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VALMEBEX.LiveSwitch.Sdp {
	/// <summary>
	/// An SDP message (RFC 4566). Origin, connection data, attributes and media sections are
	/// modelled; every other line (v=, s=, t=, b= ...) is kept as text. ToString writes the lines
	/// in the RFC's order with CRLF endings, so a parsed message writes back line for line.
	/// </summary>
	public class Message {
		private readonly List<string> _Lines = new List<string>();
		private readonly List<Attribute> _SessionAttributes = new List<Attribute>();
		private readonly List<MediaDescription> _MediaDescriptions = new List<MediaDescription>();

		private Message() {
		}

		public Origin Origin { get; private set; }

		public ConnectionData ConnectionData { get; private set; }

		public Attribute[] SessionAttributes {
			get { return _SessionAttributes.ToArray(); }
		}

		public MediaDescription[] MediaDescriptions {
			get { return _MediaDescriptions.ToArray(); }
		}

		public void AddSessionAttribute(Attribute attribute) {
			_SessionAttributes.Add(attribute);
		}

		public void AddMediaDescription(MediaDescription mediaDescription) {
			_MediaDescriptions.Add(mediaDescription);
		}

		/// <summary>
		/// Removes every session-level attribute of the type.
		/// </summary>
		public void RemoveSessionAttribute(AttributeType attributeType) {
			_SessionAttributes.RemoveAll(a => a.AttributeType == attributeType);
		}

		/// <summary>
		/// From the session-level direction attribute; Unset when there is none.
		/// </summary>
		public StreamDirection GetSessionLevelDirection() {
			var attribute = _SessionAttributes.OfType<DirectionAttribute>().FirstOrDefault();
			return attribute == null ? StreamDirection.Unset : attribute.StreamDirection;
		}

		/// <summary>
		/// Lines may end in CRLF or LF; empty lines are skipped. A line the grammar does not allow
		/// throws.
		/// </summary>
		public static Message Parse(string text) {
			var message = new Message();
			MediaDescription media = null;
			foreach (var line in text.Replace("\r\n", "\n").Split('\n').Where(l => l.Length > 0)) {
				if (line.Length < 2 || line[1] != '=') {
					throw new System.FormatException(string.Format("Not an SDP line: '{0}'.", line));
				}
				if (line[0] == 'm') {
					media = new MediaDescription(Media.Parse(line.Substring(2)));
					message._MediaDescriptions.Add(media);
				} else if (media != null) {
					media.AddLine(line);
				} else if (line[0] == 'o') {
					message.Origin = Origin.Parse(line.Substring(2));
				} else if (line[0] == 'c') {
					message.ConnectionData = ConnectionData.Parse(line.Substring(2));
				} else if (line[0] == 'a') {
					message._SessionAttributes.Add(Attribute.Parse(line.Substring(2)));
				} else {
					message._Lines.Add(line);
				}
			}
			return message;
		}

		public override string ToString() {
			var sb = new StringBuilder();
			WriteLines(sb, _Lines, t => t == 'v');
			WriteLine(sb, Origin);
			WriteLines(sb, _Lines, t => "siuep".IndexOf(t) >= 0);
			WriteLine(sb, ConnectionData);
			WriteLines(sb, _Lines, t => "vsiuep".IndexOf(t) < 0);
			foreach (var attribute in _SessionAttributes) {
				WriteLine(sb, attribute);
			}
			foreach (var mediaDescription in _MediaDescriptions) {
				sb.Append(mediaDescription);
			}
			return sb.ToString();
		}

		internal static void WriteLine(StringBuilder sb, object line) {
			if (line != null) {
				sb.Append(line).Append("\r\n");
			}
		}

		/// <summary>
		/// Writes, in their kept order, the lines whose type letter passes the filter.
		/// </summary>
		internal static void WriteLines(StringBuilder sb, List<string> lines, System.Func<char, bool> type) {
			foreach (var line in lines.Where(l => type(l[0]))) {
				WriteLine(sb, line);
			}
		}
	}
}
