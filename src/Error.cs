/*
 * Pairs an error code with a message and, when built from an exception, that exception; only code
 * and message go to and from JSON. FromJson starts from Unknown with a null message, so missing
 * keys leave those.
 */
using System;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A failure: its code, a message, and the exception behind it when there is one. The
	/// exception is not written to JSON.
	/// </summary>
	public class Error {
		public ErrorCode Code { get; set; }

		public string Message { get; set; }

		public Exception Exception { get; private set; }

		public Error(ErrorCode code, string message) {
			Code = code;
			Message = message;
		}

		public Error(ErrorCode code, Exception exception)
			: this(code, exception == null ? null : exception.Message) {
			Exception = exception;
		}

		public override string ToString() {
			// Example: StreamDirectionMismatch with message "x" formats as
			// "StreamDirectionMismatch: x".
			return string.Format("{0}: {1}", Code.ToString(), Message);
		}

		public static string ToJson(Error error) {
			return JsonSerializer.SerializeObject(error, (e, jsonObject) => {
				// The code travels as its integer value, so renumbering ErrorCode members changes
				// the JSON.
				jsonObject["code"] = JsonSerializer.SerializeInteger((int)e.Code);
				if (e.Message != null) {
					jsonObject["message"] = JsonSerializer.SerializeString(e.Message);
				}
			});
		}

		public static Error FromJson(string errorJson) {
			return JsonSerializer.DeserializeObject(errorJson, () => new Error(ErrorCode.Unknown, (string)null), (e, key, valueJson) => {
				if (key == "code") {
					e.Code = (ErrorCode)JsonSerializer.DeserializeInteger(valueJson).Value;
				} else if (key == "message") {
					e.Message = JsonSerializer.DeserializeString(valueJson);
				}
			});
		}
	}
}
