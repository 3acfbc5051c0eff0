namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// How a connection bundles its media sections on transports (RFC 8843).
	/// </summary>
	public enum BundlePolicy {
		Balanced,
		MaxCompatibility,
		MaxBundle,
		Disabled
	}
}
