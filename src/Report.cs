/*
 * Base for reports that carry only what changed between two samples. Each Process helper compares
 * a new value with an old one and returns the new value when they differ, or null when they match.
 * A null report field therefore means unchanged and is omitted when serialized. Subclasses
 * override the empty SerializeProperties and DeserializeProperties hooks to add their own keys.
 */
namespace VALMEBEX.LiveSwitch {
	public abstract class Report {

		protected virtual void SerializeProperties(System.Collections.Generic.Dictionary<string, string> jsonObject) { }

		protected virtual void DeserializeProperties(string key, string valueJson) { }

		/// <summary>
		/// The nullable result lets a value type express no change: ProcessInteger(5, 5) gives null
		/// and ProcessInteger(5, 3) gives 5.
		/// </summary>
		public static bool? ProcessBoolean(bool newValue, bool oldValue) {
			if (newValue != oldValue) {
				return newValue;
			}
			return null;
		}

		public static short? ProcessShort(short newValue, short oldValue) {
			if (newValue != oldValue) {
				return newValue;
			}
			return null;
		}

		public static int? ProcessInteger(int newValue, int oldValue) {
			if (newValue != oldValue) {
				return newValue;
			}
			return null;
		}

		public static long? ProcessLong(long newValue, long oldValue) {
			if (newValue != oldValue) {
				return newValue;
			}
			return null;
		}

		/// <summary>
		/// Because != on floating point treats NaN as unequal to itself, ProcessFloat(NaN, NaN)
		/// returns NaN rather than null.
		/// </summary>
		public static float? ProcessFloat(float newValue, float oldValue) {
			if (newValue != oldValue) {
				return newValue;
			}
			return null;
		}

		public static double? ProcessDouble(double newValue, double oldValue) {
			if (newValue != oldValue) {
				return newValue;
			}
			return null;
		}

		/// <summary>
		/// String != compares contents, so distinct instances with the same text count as
		/// unchanged. A null new value yields null whatever the old value is, the same result as no
		/// change.
		/// </summary>
		public static string ProcessString(string newValue, string oldValue) {
			if (newValue != oldValue) {
				return newValue;
			}
			return null;
		}

		/// <summary>
		/// The same reference, including both null, means unchanged, and if only one side is null
		/// the new array is returned as it is. Equal lengths are compared element by element. A
		/// different length counts as changed without looking at elements. So {true,false} against
		/// {true,true} returns the new array.
		/// </summary>
		public static bool[] ProcessBooleanArray(bool[] newValues, bool[] oldValues) {
			if (newValues == oldValues) {
				return null;
			}
			if (newValues == null || oldValues == null) {
				return newValues;
			}
			if (oldValues.Length == newValues.Length) {
				for (int i = 0; i < newValues.Length; i++) {
					if (newValues[i] != oldValues[i]) {
						return newValues;
					}
				}
				return null;
			}
			return newValues;
		}

		public static short[] ProcessShortArray(short[] newValues, short[] oldValues) {
			if (newValues == oldValues) {
				return null;
			}
			if (newValues == null || oldValues == null) {
				return newValues;
			}
			if (oldValues.Length == newValues.Length) {
				for (int i = 0; i < newValues.Length; i++) {
					if (newValues[i] != oldValues[i]) {
						return newValues;
					}
				}
				return null;
			}
			return newValues;
		}

		public static int[] ProcessIntegerArray(int[] newValues, int[] oldValues) {
			if (newValues == oldValues) {
				return null;
			}
			if (newValues == null || oldValues == null) {
				return newValues;
			}
			if (oldValues.Length == newValues.Length) {
				for (int i = 0; i < newValues.Length; i++) {
					if (newValues[i] != oldValues[i]) {
						return newValues;
					}
				}
				return null;
			}
			return newValues;
		}

		public static long[] ProcessLongArray(long[] newValues, long[] oldValues) {
			if (newValues == oldValues) {
				return null;
			}
			if (newValues == null || oldValues == null) {
				return newValues;
			}
			if (oldValues.Length == newValues.Length) {
				for (int i = 0; i < newValues.Length; i++) {
					if (newValues[i] != oldValues[i]) {
						return newValues;
					}
				}
				return null;
			}
			return newValues;
		}

		public static float[] ProcessFloatArray(float[] newValues, float[] oldValues) {
			if (newValues == oldValues) {
				return null;
			}
			if (newValues == null || oldValues == null) {
				return newValues;
			}
			if (oldValues.Length == newValues.Length) {
				for (int i = 0; i < newValues.Length; i++) {
					if (newValues[i] != oldValues[i]) {
						return newValues;
					}
				}
				return null;
			}
			return newValues;
		}

		public static double[] ProcessFloatArray(double[] newValues, double[] oldValues) {
			if (newValues == oldValues) {
				return null;
			}
			if (newValues == null || oldValues == null) {
				return newValues;
			}
			if (oldValues.Length == newValues.Length) {
				for (int i = 0; i < newValues.Length; i++) {
					if (newValues[i] != oldValues[i]) {
						return newValues;
					}
				}
				return null;
			}
			return newValues;
		}

		/// <summary>
		/// Reference equality is checked first, then either side being null. IsEquivalent decides
		/// only when both are non-null. default(T) is null here because T is constrained to a
		/// class.
		/// </summary>
		public static T ProcessObject<T>(T newValue, T oldValue) where T : class, IEquivalent<T> {
			if (newValue == oldValue) {
				return default(T);
			}
			if (newValue == null || oldValue == null) {
				return newValue;
			}
			if (newValue.IsEquivalent(oldValue)) {
				return default(T);
			}
			return newValue;
		}

		/// <summary>
		/// Pairs are compared with IsEquivalent called on the new element, so equivalence rather
		/// than reference identity decides.
		/// </summary>
		public static T[] ProcessArray<T>(T[] newValues, T[] oldValues) where T : IEquivalent<T> {
			if (newValues == oldValues) {
				return null;
			}
			if (newValues == null || oldValues == null) {
				return newValues;
			}
			if (oldValues.Length == newValues.Length) {
				for (int i = 0; i < newValues.Length; i++) {
					if (!newValues[i].IsEquivalent(oldValues[i])) {
						return newValues;
					}
				}
				return null;
			}
			return newValues;
		}
	}
}
