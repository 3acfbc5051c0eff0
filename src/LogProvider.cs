using System;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Writes log entries of its level and above somewhere.
	/// </summary>
	public abstract class LogProvider {
		public LogLevel Level { get; set; }

		protected LogProvider(LogLevel level) {
			Level = level;
		}

		public void Log(LogLevel level, string tag, string message, Exception exception) {
			if (level >= Level) {
				DoLog(level, tag, message, exception);
			}
		}

		protected abstract void DoLog(LogLevel level, string tag, string message, Exception exception);
	}
}
