using System;
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// General helpers.
	/// </summary>
	public static class Utility {
		/// <summary>
		/// A new random identifier: 32 lower-case hex digits.
		/// </summary>
		public static string GenerateId() {
			return Guid.NewGuid().ToString("N");
		}

		/// <summary>
		/// The first element, or the default value when the list is null or empty.
		/// </summary>
		public static T FirstOrDefault<T>(IList<T> list) {
			return list == null || list.Count == 0 ? default(T) : list[0];
		}

		/// <summary>
		/// The last element, or the default value when the list is null or empty.
		/// </summary>
		public static T LastOrDefault<T>(IList<T> list) {
			return list == null || list.Count == 0 ? default(T) : list[list.Count - 1];
		}
	}
}
