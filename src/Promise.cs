using System;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// The side of a Future that settles it.
	/// </summary>
	public class Promise<T> : Future<T> {
		public bool Resolve(T result) {
			return Settle(result, null);
		}

		public bool Reject(Exception exception) {
			return Settle(default(T), exception ?? new Exception("Promise rejected."));
		}
	}
}
