namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Base64 text for byte buffers.
	/// </summary>
	public static class Base64 {
		/// <summary>
		/// Encodes the buffer's bytes (from Index, for Length); null gives null.
		/// </summary>
		public static string EncodeBuffer(DataBuffer buffer) {
			if (buffer == null) {
				return null;
			}
			return System.Convert.ToBase64String(buffer.Data, buffer.Index, buffer.Length);
		}

		/// <summary>
		/// Throws a FormatException on text that is not Base64; null gives null.
		/// </summary>
		public static byte[] Decode(string value) {
			if (value == null) {
				return null;
			}
			return System.Convert.FromBase64String(value);
		}
	}
}
