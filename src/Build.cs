namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Facts about the running build.
	/// </summary>
	public static class Build {
		/// <summary>
		/// The version of the library, as written into each signalling message.
		/// </summary>
		public static string Version {
			get { return typeof(Build).Assembly.GetName().Version.ToString(); }
		}
	}
}
