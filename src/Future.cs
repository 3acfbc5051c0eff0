using System;
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A result that arrives later. Callbacks given to Then run once the result is resolved or
	/// rejected, at once when it already is.
	/// </summary>
	public abstract class Future<T> {
		private readonly object _Lock = new object();
		private readonly List<Action1<T>> _ResolveActions = new List<Action1<T>>();
		private readonly List<Action1<Exception>> _RejectActions = new List<Action1<Exception>>();

		protected bool Settled { get; private set; }

		public bool IsResolved { get; private set; }

		public bool IsRejected { get; private set; }

		public T Result { get; private set; }

		public Exception Exception { get; private set; }

		public Future<T> Then(Action1<T> resolveAction, Action1<Exception> rejectAction) {
			lock (_Lock) {
				if (!Settled) {
					if (resolveAction != null) {
						_ResolveActions.Add(resolveAction);
					}
					if (rejectAction != null) {
						_RejectActions.Add(rejectAction);
					}
					return this;
				}
			}
			if (IsResolved) {
				if (resolveAction != null) {
					resolveAction(Result);
				}
			} else if (rejectAction != null) {
				rejectAction(Exception);
			}
			return this;
		}

		/// <summary>
		/// Settles the future once; a second call does nothing and returns false.
		/// </summary>
		protected bool Settle(T result, Exception exception) {
			Action1<T>[] resolveActions;
			Action1<Exception>[] rejectActions;
			lock (_Lock) {
				if (Settled) {
					return false;
				}
				Settled = true;
				Result = result;
				Exception = exception;
				IsResolved = exception == null;
				IsRejected = exception != null;
				resolveActions = _ResolveActions.ToArray();
				rejectActions = _RejectActions.ToArray();
				_ResolveActions.Clear();
				_RejectActions.Clear();
			}
			if (exception == null) {
				foreach (var action in resolveActions) {
					action(result);
				}
			} else {
				foreach (var action in rejectActions) {
					action(exception);
				}
			}
			return true;
		}
	}
}
