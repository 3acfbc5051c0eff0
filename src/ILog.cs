using System;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A logger for one tag, usually a class name.
	/// </summary>
	public interface ILog {
		bool IsVerboseEnabled { get; }

		void Verbose(string message);

		void Debug(string message);

		void Info(string message);

		void Warn(string message);

		void Error(string message);

		void Error(string message, Exception exception);
	}
}
