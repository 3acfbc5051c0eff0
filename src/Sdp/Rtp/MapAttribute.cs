/*
 * Maps one payload type to its codec name, clock rate and optional encoding parameters, splitting
 * and rejoining them at '/'. GetRtpMapAttribute in MediaDescription matches against these fields.
 */
namespace VALMEBEX.LiveSwitch.Sdp.Rtp {
	/// <summary>
	/// "a=rtpmap:&lt;payload type&gt; &lt;name&gt;/&lt;clock rate&gt;[/&lt;parameters&gt;]", for
	/// example "a=rtpmap:111 opus/48000/2".
	/// </summary>
	public class MapAttribute : Attribute {
		public MapAttribute(int payloadType, string formatName, int clockRate, string formatParameters) {
			PayloadType = payloadType;
			FormatName = formatName;
			ClockRate = clockRate;
			FormatParameters = formatParameters;
			AttributeType = AttributeType.RtpMapAttribute;
			MultiplexingCategory = AttributeCategory.IdenticalPerPt;
		}

		public int PayloadType { get; private set; }

		public string FormatName { get; private set; }

		public int ClockRate { get; private set; }

		/// <summary>
		/// The encoding parameters (for audio, the channel count), or null when not written.
		/// </summary>
		public string FormatParameters { get; private set; }

		protected override string GetAttributeValue() {
			// The third field and its slash are written only when present, so "111 opus/48000/2"
			// and "0 PCMU/8000" both write back as read.
			return string.Format("{0} {1}/{2}{3}", PayloadType, FormatName, ClockRate, FormatParameters == null ? "" : "/" + FormatParameters);
		}

		internal static Attribute FromAttributeValue(string value) {
			var space = value.IndexOf(' ');
			// Everything after the first space is split at '/'. A missing clock rate throws, and
			// any field after the third is not kept.
			var encoding = value.Substring(space + 1).Split('/');
			return new MapAttribute(int.Parse(value.Substring(0, space)), encoding[0], int.Parse(encoding[1]), encoding.Length > 2 ? encoding[2] : null);
		}
	}
}
