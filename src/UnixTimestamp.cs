/*
 * Converts between DateTime and Unix milliseconds through a fixed UTC epoch.
 */
using System;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Conversions between DateTime and milliseconds since 1970-01-01 UTC.
	/// </summary>
	public static class UnixTimestamp {
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static long DateTimeToUnixMillis(DateTime dateTime) {
			// Local and Unspecified times are treated as local and shifted to UTC first. The cast
			// drops any fraction of a millisecond, toward zero.
			return (long)(dateTime.ToUniversalTime() - Epoch).TotalMilliseconds;
		}

		public static DateTime UnixMillisToDateTime(long unixMillis) {
			// The result has Kind Utc, like Epoch.
			return Epoch.AddMilliseconds(unixMillis);
		}
	}
}
