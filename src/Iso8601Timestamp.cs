using System;
using System.Globalization;

namespace VALMEBEX.LiveSwitch {
    /// <summary>
    /// ISO 8601 timestamps in UTC.
    /// </summary>
    public static class Iso8601Timestamp {

        /// <summary>
        /// Example: 2024-05-01 12:30:45.1234567 UTC gives "2024-05-01T12:30:45.123456Z". A local
        /// time is converted to UTC; an unspecified one is taken as UTC.
        /// </summary>
        public static string DateTimeToIso8601(DateTime dateTime) {
            if (dateTime.Kind == DateTimeKind.Local) {
                dateTime = dateTime.ToUniversalTime();
            }
            return dateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.ffffff'Z'", CultureInfo.InvariantCulture);
        }
    }
}
