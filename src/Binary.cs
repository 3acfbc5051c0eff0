namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Converts integers to and from bytes in network (big-endian) or little-endian order.
	/// </summary>
	public static class Binary {
		/// <summary>
		/// The low 24 bits of value as 3 bytes.
		/// </summary>
		public static byte[] ToBytes24(int value, bool littleEndian) {
			var bytes = new byte[3];
			Write(value, 3, littleEndian, bytes, 0);
			return bytes;
		}

		/// <summary>
		/// Writes the low count bytes of value into data at index.
		/// </summary>
		internal static void Write(long value, int count, bool littleEndian, byte[] data, int index) {
			for (var i = 0; i < count; i++) {
				var shift = 8 * (littleEndian ? i : count - 1 - i);
				data[index + i] = (byte)(value >> shift);
			}
		}

		/// <summary>
		/// Reads count bytes from data at index as an unsigned integer.
		/// </summary>
		internal static long Read(byte[] data, int index, int count, bool littleEndian) {
			long value = 0;
			for (var i = 0; i < count; i++) {
				var shift = 8 * (littleEndian ? i : count - 1 - i);
				value |= (long)data[index + i] << shift;
			}
			return value;
		}
	}
}
