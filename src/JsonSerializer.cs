/*
 * Writes model objects from dictionaries of already-serialized values and reads them through
 * Newtonsoft JTokens. On reading, each property's raw JSON text goes back to a callback, which
 * hands it to the typed helpers here again, so nested values are parsed once per level. Objects
 * and arrays throw FormatException on the wrong JSON type. Booleans and numbers come back null on
 * a token of another type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Writes and reads JSON for the model classes. Objects are built from the dictionary of raw
	/// JSON values a callback fills, and read by handing each key with its raw JSON value to a
	/// callback. JSON null stands for a null object, array, string or number.
	/// </summary>
	public static class JsonSerializer {

		public static string SerializeObject<T>(T instance, Action2<T, Dictionary<string, string>> serializeProperties) {
			if (instance == null) {
				return "null";
			}
			var jsonObject = new Dictionary<string, string>();
			// The callback must store finished JSON text, not plain values. The output keeps the
			// dictionary's enumeration order.
			serializeProperties(instance, jsonObject);
			var sb = new StringBuilder("{");
			var first = true;
			foreach (var pair in jsonObject) {
				if (!first) {
					sb.Append(",");
				}
				first = false;
				// Keys are escaped as JSON strings. A null value becomes JSON null. For example,
				// the entry "id" with the value "\"x\"" writes {"id":"x"}.
				sb.Append(SerializeString(pair.Key)).Append(":").Append(pair.Value ?? "null");
			}
			return sb.Append("}").ToString();
		}

		/// <summary>
		/// Null for JSON null; otherwise a new instance from the factory, with the callback called
		/// once per key.
		/// </summary>
		public static T DeserializeObject<T>(string json, Function0<T> create, Action3<T, string, string> deserializeProperty) {
			var token = Parse(json);
			// A null input string and JSON null both give default(T), which is null for a class.
			if (token == null || token.Type == JTokenType.Null) {
				return default(T);
			}
			if (token.Type != JTokenType.Object) {
				throw new FormatException("JSON object expected.");
			}
			var instance = create();
			foreach (var property in ((JObject)token).Properties()) {
				// Raw writes the value back as compact text, so the callback receives something
				// like "[1,2]" or "\"abc\"", not a parsed value.
				deserializeProperty(instance, property.Name, Raw(property.Value));
			}
			return instance;
		}

		public static string SerializeObjectArray<T>(T[] instances, Function1<T, string> serialize) {
			if (instances == null) {
				return "null";
			}
			var values = new string[instances.Length];
			for (var i = 0; i < instances.Length; i++) {
				// Each element goes through the callback, so a null element becomes whatever the
				// callback writes for null, such as "null" from SerializeString.
				values[i] = serialize(instances[i]);
			}
			return "[" + string.Join(",", values) + "]";
		}

		public static List<T> DeserializeObjectArray<T>(string json, Function1<string, T> deserialize) {
			var array = ParseArray(json);
			if (array == null) {
				return null;
			}
			var list = new List<T>();
			foreach (var item in array) {
				list.Add(deserialize(Raw(item)));
			}
			return list;
		}

		public static string SerializeString(string value) {
			return value == null ? "null" : JsonConvert.ToString(value);
		}

		public static string DeserializeString(string json) {
			var token = Parse(json);
			return token == null || token.Type == JTokenType.Null ? null : token.Value<string>();
		}

		public static string SerializeBoolean(bool? value) {
			return value.HasValue ? (value.Value ? "true" : "false") : "null";
		}

		public static bool? DeserializeBoolean(string json) {
			var token = Parse(json);
			// A token of any other type, such as the string "true", gives null rather than an
			// error.
			return token == null || token.Type != JTokenType.Boolean ? (bool?)null : token.Value<bool>();
		}

		public static string SerializeInteger(int? value) {
			return value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : "null";
		}

		public static int? DeserializeInteger(string json) {
			var token = Parse(json);
			// Only Integer and Float tokens count as numbers, so a quoted "5" gives null.
			return IsNumber(token) ? token.Value<int>() : (int?)null;
		}

		public static string SerializeLong(long? value) {
			return value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : "null";
		}

		public static long? DeserializeLong(string json) {
			var token = Parse(json);
			return IsNumber(token) ? token.Value<long>() : (long?)null;
		}

		public static string SerializeDouble(double? value) {
			// The "R" format keeps enough digits that reading the text back gives the same double.
			return value.HasValue ? value.Value.ToString("R", CultureInfo.InvariantCulture) : "null";
		}

		public static double? DeserializeDouble(string json) {
			var token = Parse(json);
			return IsNumber(token) ? token.Value<double>() : (double?)null;
		}

		public static string SerializeStringArray(string[] values) {
			return SerializeObjectArray(values, SerializeString);
		}

		public static string[] DeserializeStringArray(string json) {
			var list = DeserializeObjectArray(json, DeserializeString);
			return list == null ? null : list.ToArray();
		}

		public static string SerializeIntegerArray(int[] values) {
			return values == null ? "null" : SerializeObjectArray(Array.ConvertAll(values, v => (int?)v), SerializeInteger);
		}

		public static int[] DeserializeIntegerArray(string json) {
			// .Value makes a JSON null element throw InvalidOperationException instead of leaving
			// a gap. The long array below does the same.
			var list = DeserializeObjectArray(json, item => DeserializeInteger(item).Value);
			return list == null ? null : list.ToArray();
		}

		public static string SerializeLongArray(long[] values) {
			return values == null ? "null" : SerializeObjectArray(Array.ConvertAll(values, v => (long?)v), SerializeLong);
		}

		public static long[] DeserializeLongArray(string json) {
			var list = DeserializeObjectArray(json, item => DeserializeLong(item).Value);
			return list == null ? null : list.ToArray();
		}

		private static bool IsNumber(JToken token) {
			return token != null && (token.Type == JTokenType.Integer || token.Type == JTokenType.Float);
		}

		private static JArray ParseArray(string json) {
			var token = Parse(json);
			if (token == null || token.Type == JTokenType.Null) {
				return null;
			}
			if (token.Type != JTokenType.Array) {
				throw new FormatException("JSON array expected.");
			}
			return (JArray)token;
		}

		private static string Raw(JToken token) {
			// Formatting.None writes the text with no indentation or line breaks.
			return token.ToString(Formatting.None);
		}

		/// <summary>
		/// Reads strings as they are: no date or culture conversion.
		/// </summary>
		private static JToken Parse(string json) {
			if (json == null) {
				return null;
			}
			using (var reader = new JsonTextReader(new StringReader(json))) {
				reader.DateParseHandling = DateParseHandling.None;
				// Decimal numbers are read as double, not decimal, to match the double, int and
				// long readers.
				reader.FloatParseHandling = FloatParseHandling.Double;
				return JToken.ReadFrom(reader);
			}
		}
	}
}
