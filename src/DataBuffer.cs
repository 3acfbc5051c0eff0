using System;
using System.Threading;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A window (Index, Length) on a byte array, read and written at offsets from Index. Integers
	/// are big-endian (network order) unless LittleEndian is set. Out-of-window access throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public class DataBuffer {
		private byte[] _Data;
		private DataBufferPool _Pool;

		internal DataBuffer(byte[] data, int index, int length, bool littleEndian, DataBufferPool pool) {
			_Data = data;
			Index = index;
			Length = length;
			LittleEndian = littleEndian;
			_Pool = pool;
		}

		/// <summary>
		/// A big-endian buffer over the whole array, sharing it (no copy).
		/// </summary>
		public static DataBuffer Wrap(byte[] data) {
			if (data == null) {
				throw new ArgumentNullException("data");
			}
			return new DataBuffer(data, 0, data.Length, false, null);
		}

		/// <summary>
		/// The whole underlying array; the buffer's bytes start at Index. Null once a pooled buffer is freed.
		/// </summary>
		public byte[] Data {
			get { return _Data; }
		}

		public int Index { get; private set; }

		public int Length { get; private set; }

		public bool LittleEndian { get; set; }

		/// <summary>
		/// A copy of the buffer's bytes.
		/// </summary>
		public byte[] ToArray() {
			var copy = new byte[Length];
			System.Buffer.BlockCopy(_Data, Index, copy, 0, Length);
			return copy;
		}

		/// <summary>
		/// Gives a pooled buffer's array back to its pool; the buffer must not be used after. Does
		/// nothing for a wrapped buffer or a second time.
		/// </summary>
		public void Free() {
			var pool = Interlocked.Exchange(ref _Pool, null);
			if (pool != null) {
				var data = _Data;
				_Data = null;
				pool.Return(data);
			}
		}

		public string ToHexString() {
			return BitAssistant.GetHexString(_Data, Index, Length);
		}

		/// <summary>
		/// Writes the low 4 bits of value into the byte at offset, starting bitOffset bits from its
		/// most significant bit (0 is the high nibble, 4 the low one); the other bits stay.
		/// </summary>
		public void Write4(int value, int offset, int bitOffset) {
			if (bitOffset < 0 || bitOffset > 4) {
				throw new ArgumentOutOfRangeException("bitOffset");
			}
			var i = Check(offset, 1);
			var shift = 4 - bitOffset;
			var mask = 0x0F << shift;
			_Data[i] = (byte)((_Data[i] & ~mask) | ((value & 0x0F) << shift));
		}

		public void Write8(int value, int offset) {
			_Data[Check(offset, 1)] = (byte)value;
		}

		public void Write16(int value, int offset) {
			Binary.Write(value, 2, LittleEndian, _Data, Check(offset, 2));
		}

		public void Write32(long value, int offset) {
			Binary.Write(value, 4, LittleEndian, _Data, Check(offset, 4));
		}

		public void WriteBytes(byte[] bytes, int offset) {
			System.Buffer.BlockCopy(bytes, 0, _Data, Check(offset, bytes.Length), bytes.Length);
		}

		public int Read8(int offset) {
			return _Data[Check(offset, 1)];
		}

		public int Read16(int offset) {
			return (int)Binary.Read(_Data, Check(offset, 2), 2, LittleEndian);
		}

		/// <summary>
		/// Unsigned, 0 to 4294967295.
		/// </summary>
		public long Read32(int offset) {
			return Binary.Read(_Data, Check(offset, 4), 4, LittleEndian);
		}

		public byte[] ReadBytes(int offset, int length) {
			var bytes = new byte[length];
			System.Buffer.BlockCopy(_Data, Check(offset, length), bytes, 0, length);
			return bytes;
		}

		/// <summary>
		/// The array index of offset, once count bytes from it are known to lie in the window.
		/// </summary>
		private int Check(int offset, int count) {
			if (offset < 0 || count < 0 || offset > Length - count) {
				throw new ArgumentOutOfRangeException("offset", string.Format("{0} bytes at offset {1} do not fit in a buffer of length {2}.", count, offset, Length));
			}
			return Index + offset;
		}
	}
}
