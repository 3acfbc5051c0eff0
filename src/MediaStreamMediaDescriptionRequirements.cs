namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// What an audio or video stream hands its manager to create its section: media type, the
	/// formats by payload type in order, direction, mute, and the sender's SSRC and CNAME.
	/// </summary>
	internal class MediaStreamMediaDescriptionRequirements : MediaDescriptionRequirements, IMediaStreamMediaDescriptionRequirementsBase {
		public string MediaType { get; set; }

		public int[] PayloadTypes { get; set; }

		public FormatInfo[] Formats { get; set; }

		public StreamDirection Direction { get; set; }

		public bool LocalMuted { get; set; }

		public long SynchronizationSource { get; set; }

		public string CanonicalName { get; set; }

		public int Bandwidth { get; set; }
	}
}
