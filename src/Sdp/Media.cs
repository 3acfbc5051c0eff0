namespace VALMEBEX.LiveSwitch.Sdp {
	/// <summary>
	/// The m= line: "m=&lt;media type&gt; &lt;port&gt;[/&lt;port count&gt;] &lt;protocol&gt;
	/// &lt;formats&gt;".
	/// </summary>
	public class Media {
		public Media(string mediaType, int transportPort, string transportProtocol, string formatDescription) {
			MediaType = mediaType;
			TransportPort = transportPort;
			TransportProtocol = transportProtocol;
			FormatDescription = formatDescription;
		}

		public string MediaType { get; set; }

		public int TransportPort { get; set; }

		/// <summary>
		/// The port count written after '/', or 0 when none is written.
		/// </summary>
		public int NumberOfPorts { get; private set; }

		public string TransportProtocol { get; set; }

		/// <summary>
		/// The formats (payload types, or a usage token), space-separated as written.
		/// </summary>
		public string FormatDescription { get; set; }

		public override string ToString() {
			return string.Format("m={0} {1}{2} {3} {4}", MediaType, TransportPort, NumberOfPorts == 0 ? "" : "/" + NumberOfPorts, TransportProtocol, FormatDescription);
		}

		internal static Media Parse(string value) {
			var parts = value.Split(new[] { ' ' }, 4);
			var port = parts[1].Split('/');
			return new Media(parts[0], int.Parse(port[0]), parts[2], parts[3]) {
				NumberOfPorts = port.Length > 1 ? int.Parse(port[1]) : 0
			};
		}
	}
}
