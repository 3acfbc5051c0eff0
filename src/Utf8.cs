namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// UTF-8 text to bytes and back.
	/// </summary>
	public static class Utf8 {
		public static byte[] Encode(string value) {
			return System.Text.Encoding.UTF8.GetBytes(value);
		}

		public static string Decode(byte[] data) {
			return System.Text.Encoding.UTF8.GetString(data);
		}
	}
}
