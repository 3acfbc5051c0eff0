using System;
using System.Collections.Generic;
using System.Threading;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A process-wide store of byte arrays, kept by length, seen through one tracer per owning type.
	/// A tracer counts the buffers its owner took and has not freed yet.
	/// </summary>
	public class DataBufferPool : IDataBufferPool {
		/// <summary>
		/// Freed arrays beyond this many of one length are left to the garbage collector.
		/// </summary>
		private const int _MaxKeptPerLength = 32;
		private static readonly object _Lock = new object();
		private static readonly Dictionary<int, Stack<byte[]>> _Kept = new Dictionary<int, Stack<byte[]>>();
		private static readonly Dictionary<Type, DataBufferPool> _Tracers = new Dictionary<Type, DataBufferPool>();

		private int _Outstanding;

		private DataBufferPool() { }

		/// <summary>
		/// The same tracer for every call with the same type.
		/// </summary>
		public static IDataBufferPool GetTracer(Type owner) {
			if (owner == null) {
				throw new ArgumentNullException("owner");
			}
			lock (_Lock) {
				DataBufferPool tracer;
				if (!_Tracers.TryGetValue(owner, out tracer)) {
					tracer = new DataBufferPool();
					_Tracers[owner] = tracer;
				}
				return tracer;
			}
		}

		/// <summary>
		/// Buffers taken through this tracer and not freed yet.
		/// </summary>
		public int Outstanding {
			get { return Volatile.Read(ref _Outstanding); }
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
			Interlocked.Increment(ref _Outstanding);
			return new DataBuffer(data, 0, length, littleEndian, this);
		}

		internal void Return(byte[] data) {
			Interlocked.Decrement(ref _Outstanding);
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
