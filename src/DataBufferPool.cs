using System;
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A process-wide store of byte arrays, kept by length; every owner type takes from the same
	/// store.
	/// </summary>
	public class DataBufferPool : IDataBufferPool {
		/// <summary>
		/// Freed arrays beyond this many of one length are left to the garbage collector.
		/// </summary>
		private const int _MaxKeptPerLength = 32;
		private static readonly object _Lock = new object();
		private static readonly Dictionary<int, Stack<byte[]>> _Kept = new Dictionary<int, Stack<byte[]>>();
		private static readonly DataBufferPool _Pool = new DataBufferPool();

		private DataBufferPool() { }

		/// <summary>
		/// The pool as the owner type takes from it.
		/// </summary>
		public static IDataBufferPool GetTracer(Type owner) {
			return _Pool;
		}

		public DataBuffer Take(int length) {
			return Take(length, false, false);
		}

		public DataBuffer Take(int length, bool littleEndian, bool clear) {
			if (length < 0) {
				throw new ArgumentOutOfRangeException("length");
			}
			byte[] data = null;
			lock (_Lock) {
				Stack<byte[]> kept;
				if (_Kept.TryGetValue(length, out kept) && kept.Count > 0) {
					data = kept.Pop();
				}
			}
			if (data == null) {
				data = new byte[length];
			}
			else if (clear) {
				Array.Clear(data, 0, length);
			}
			return new DataBuffer(data, 0, length, littleEndian, this);
		}

		internal void Return(byte[] data) {
			lock (_Lock) {
				Stack<byte[]> kept;
				if (!_Kept.TryGetValue(data.Length, out kept)) {
					kept = new Stack<byte[]>();
					_Kept[data.Length] = kept;
				}
				if (kept.Count < _MaxKeptPerLength) {
					kept.Push(data);
				}
			}
		}
	}
}
