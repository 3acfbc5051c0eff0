using System.Text;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Byte helpers.
	/// </summary>
	public static class BitAssistant {
		public static int CastInteger(byte value) {
			return value;
		}

		/// <summary>
		/// Lower-case hex, two digits a byte, no separators.
		/// </summary>
		public static string GetHexString(byte[] data) {
			return GetHexString(data, 0, data.Length);
		}

		public static string GetHexString(byte[] data, int index, int length) {
			var sb = new StringBuilder(length * 2);
			for (var i = index; i < index + length; i++) {
				sb.Append(data[i].ToString("x2"));
			}
			return sb.ToString();
		}
	}
}
