/*
 * Formats each log entry as a single line of text and writes it to the diagnostics trace.
 */
using System;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Writes log entries to System.Diagnostics.Trace.
	/// </summary>
	public class TraceLogProvider : LogProvider {
		public TraceLogProvider(LogLevel level) : base(level) {
		}

		protected override void DoLog(LogLevel level, string tag, string message, Exception exception) {
			// The line holds the UTC time in round-trip ISO 8601 form, the level in upper case,
			// the tag in brackets, and then the message.
			var line = string.Format("{0} {1} [{2}] {3}", DateTime.UtcNow.ToString("o"), level.ToString().ToUpperInvariant(), tag, message);
			if (exception != null) {
				// The exception's ToString, with its message and stack trace, follows the message
				// after a space.
				line += " " + exception;
			}
			System.Diagnostics.Trace.WriteLine(line);
		}
	}
}
