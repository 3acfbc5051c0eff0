namespace VALMEBEX.LiveSwitch.Sdp {
	/// <summary>
	/// Media type tokens of the m= line.
	/// </summary>
	public static class MediaType {
		public static string Audio { get { return "audio"; } }
		public static string Video { get { return "video"; } }
		public static string Application { get { return "application"; } }
	}
}
