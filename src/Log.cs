/*
 * A static log that passes each entry to every registered provider, and each provider filters by
 * its own level. The static methods write under the tag "Default"; loggers from GetLogger write
 * under the type's full name. Providers live in an array that registration replaces under a lock,
 * so writers loop over a snapshot without locking.
 */
using System;
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// The log: entries go to every registered provider whose level lets them through.
	/// </summary>
	public static class Log {
		private static readonly object _Lock = new object();
		private static LogProvider[] _Providers = new LogProvider[0];
		private static readonly ILog _Default = new Logger("Default");

		public static void RegisterProvider(LogProvider provider) {
			lock (_Lock) {
				// A new array is built and swapped in, so a Write already looping over the old
				// array is unaffected. A provider registered twice gets each entry twice.
				var providers = new List<LogProvider>(_Providers);
				providers.Add(provider);
				_Providers = providers.ToArray();
			}
		}

		public static ILog GetLogger(Type type) {
			return new Logger(type.FullName);
		}

		public static bool IsVerboseEnabled {
			get { return _Default.IsVerboseEnabled; }
		}

		public static void Verbose(string message) {
			_Default.Verbose(message);
		}

		public static void Debug(string message) {
			_Default.Debug(message);
		}

		public static void Info(string message) {
			_Default.Info(message);
		}

		public static void Warn(string message) {
			_Default.Warn(message);
		}

		public static void Error(string message) {
			_Default.Error(message);
		}

		public static void Error(string message, Exception exception) {
			_Default.Error(message, exception);
		}

		private static void Write(LogLevel level, string tag, string message, Exception exception) {
			// _Providers is read once at the start of the loop, with no lock, so a provider
			// registered meanwhile misses this entry.
			foreach (var provider in _Providers) {
				provider.Log(level, tag, message, exception);
			}
		}

		private class Logger : ILog {
			private readonly string _Tag;

			public Logger(string tag) {
				_Tag = tag;
			}

			public bool IsVerboseEnabled {
				get {
					foreach (var provider in _Providers) {
						// Verbose is the lowest level, so this is true only when some provider is
						// set to Verbose. With no providers it is false.
						if (provider.Level <= LogLevel.Verbose) {
							return true;
						}
					}
					return false;
				}
			}

			public void Verbose(string message) {
				Write(LogLevel.Verbose, _Tag, message, null);
			}

			public void Debug(string message) {
				Write(LogLevel.Debug, _Tag, message, null);
			}

			public void Info(string message) {
				Write(LogLevel.Info, _Tag, message, null);
			}

			public void Warn(string message) {
				Write(LogLevel.Warn, _Tag, message, null);
			}

			public void Error(string message) {
				Write(LogLevel.Error, _Tag, message, null);
			}

			public void Error(string message, Exception exception) {
				Write(LogLevel.Error, _Tag, message, exception);
			}
		}
	}
}
