/*
 * MediaTrackReport holds nullable bitrate, frame size, frame rate and frame count figures for one
 * media track. The internal constructor fills each figure by passing the current stats value and
 * the previous one to the base class's Process helpers. When there are no previous stats, 0 is
 * passed as the previous value. JSON writes only the figures that have a value and reads each key
 * straight back into its nullable property, so a figure missing from the JSON stays null.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary />
	public class MediaTrackReport : Report {
		/// <summary />
		public int? MaxBitrate { get; set; }
		/// <summary />
		public int? MinBitrate { get; set; }
		/// <summary />
		public int? Bitrate { get; set; }
		/// <summary />
		public int? FrameWidth { get; set; }
		/// <summary />
		public int? FrameHeight { get; set; }
		/// <summary />
		public double? FrameRate { get; set; }
		/// <summary />
		public long? FramesSent { get; set; }
		/// <summary />
		public long? FramesReceived { get; set; }
		/// <summary />
		public long? FramesDropped { get; set; }
		/// <summary />
		public long? FramesCorrupted { get; set; }
		/// <summary />
		public long? FramesDecoded { get; set; }
		/// <summary />
		public long? FramesEncoded { get; set; }

		/// <summary />
		public MediaTrackReport() : base() {
		}

		/// <summary>
		/// stats is read with no null check, so it must be non-null. lastStats may be null.
		/// </summary>
		internal MediaTrackReport(MediaTrackStats stats, MediaTrackStats lastStats) : base() {
			// On the first report there are no previous stats. Every Process call then gets 0 as
			// its previous value, so for example FramesSent gets (stats.FramesSent, 0L).
			var useZero = lastStats == null;
			MinBitrate = ProcessInteger(stats.MinBitrate, useZero ? 0 : lastStats.MinBitrate);
			MaxBitrate = ProcessInteger(stats.MaxBitrate, useZero ? 0 : lastStats.MaxBitrate);
			Bitrate = ProcessInteger(stats.Bitrate, useZero ? 0 : lastStats.Bitrate);
			FramesCorrupted = ProcessLong(stats.FramesCorrupted, useZero ? 0L : lastStats.FramesCorrupted);
			FramesDecoded = ProcessLong(stats.FramesDecoded, useZero ? 0L : lastStats.FramesDecoded);
			FramesDropped = ProcessLong(stats.FramesDropped, useZero ? 0L : lastStats.FramesDropped);
			FramesEncoded = ProcessLong(stats.FramesEncoded, useZero ? 0L : lastStats.FramesEncoded);
			FrameHeight = ProcessInteger(stats.FrameHeight, useZero ? 0 : lastStats.FrameHeight);
			// FrameRate goes through the double helper, bitrates and frame sizes through the
			// integer one, and frame counts through the long one. Each helper matches the
			// property's type.
			FrameRate = ProcessDouble(stats.FrameRate, useZero ? 0d : lastStats.FrameRate);
			FramesReceived = ProcessLong(stats.FramesReceived, useZero ? 0L : lastStats.FramesReceived);
			FramesSent = ProcessLong(stats.FramesSent, useZero ? 0L : lastStats.FramesSent);
			FrameWidth = ProcessInteger(stats.FrameWidth, useZero ? 0 : lastStats.FrameWidth);
		}

		/// <summary />
		public string ToJson() {
			return ToJson(this);
		}

		/// <summary />
		public static string ToJson(MediaTrackReport instance) {
			// The lambda calls SerializeProperties on the object, so the base keys and this
			// class's keys are all written.
			return VALMEBEX.LiveSwitch.JsonSerializer.SerializeObject(instance, (obj, jsonObject) => {
				obj.SerializeProperties(jsonObject);
			});
		}

		/// <summary />
		public static MediaTrackReport FromJson(string instanceJson) {
			// The factory uses the public constructor, so every figure starts as null until its
			// key is read.
			return VALMEBEX.LiveSwitch.JsonSerializer.DeserializeObject(instanceJson, () => {
				return new MediaTrackReport();
			}, (obj, key, valueJson) => {
				obj.DeserializeProperties(key, valueJson);
			});
		}

		/// <summary />
		public static string ToJsonArray(MediaTrackReport[] array) {
			return JsonSerializer.SerializeObjectArray(array, ToJson);
		}

		/// <summary />
		public static MediaTrackReport[] FromJsonArray(string arrayJson) {
			var collection = JsonSerializer.DeserializeObjectArray(arrayJson, (obj) => {
				return FromJson(obj);
			});
			// A null array from the deserializer is returned as null rather than as an empty
			// array.
			if (collection == null) {
				return null;
			}
			return collection.ToArray();
		}

		/// <summary />
		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			// The test is for null, not zero. Unlike ClientInfo's counts, a measured 0 is still
			// written, and only an absent figure is left out.
			if (MinBitrate != null) {
				jsonObject["minBitrate"] = JsonSerializer.SerializeInteger(MinBitrate);
			}
			if (MaxBitrate != null) {
				jsonObject["maxBitrate"] = JsonSerializer.SerializeInteger(MaxBitrate);
			}
			if (Bitrate != null) {
				jsonObject["bitrate"] = JsonSerializer.SerializeInteger(Bitrate);
			}
			if (FrameWidth != null) {
				jsonObject["frameWidth"] = JsonSerializer.SerializeInteger(FrameWidth);
			}
			if (FrameHeight != null) {
				jsonObject["frameHeight"] = JsonSerializer.SerializeInteger(FrameHeight);
			}
			if (FrameRate != null) {
				jsonObject["frameRate"] = JsonSerializer.SerializeDouble(FrameRate);
			}
			if (FramesSent != null) {
				jsonObject["framesSent"] = JsonSerializer.SerializeLong(FramesSent);
			}
			if (FramesReceived != null) {
				jsonObject["framesReceived"] = JsonSerializer.SerializeLong(FramesReceived);
			}
			if (FramesDecoded != null) {
				jsonObject["framesDecoded"] = JsonSerializer.SerializeLong(FramesDecoded);
			}
			if (FramesDropped != null) {
				jsonObject["framesDropped"] = JsonSerializer.SerializeLong(FramesDropped);
			}
			if (FramesCorrupted != null) {
				jsonObject["framesCorrupted"] = JsonSerializer.SerializeLong(FramesCorrupted);
			}
			if (FramesEncoded != null) {
				jsonObject["framesEncoded"] = JsonSerializer.SerializeLong(FramesEncoded);
			}
		}

		/// <summary />
		protected override void DeserializeProperties(string key, string valueJson) {
			// The base handles its own keys first. Values are assigned as nullable with no .Value,
			// so a key with no number leaves the figure null instead of throwing.
			base.DeserializeProperties(key, valueJson);
			switch (key) {
				case "minBitrate":
					MinBitrate = JsonSerializer.DeserializeInteger(valueJson);
					break;
				case "maxBitrate":
					MaxBitrate = JsonSerializer.DeserializeInteger(valueJson);
					break;
				case "bitrate":
					Bitrate = JsonSerializer.DeserializeInteger(valueJson);
					break;
				case "frameWidth":
					FrameWidth = JsonSerializer.DeserializeInteger(valueJson);
					break;
				case "frameHeight":
					FrameHeight = JsonSerializer.DeserializeInteger(valueJson);
					break;
				case "frameRate":
					FrameRate = JsonSerializer.DeserializeDouble(valueJson);
					break;
				case "framesSent":
					FramesSent = JsonSerializer.DeserializeLong(valueJson);
					break;
				case "framesReceived":
					FramesReceived = JsonSerializer.DeserializeLong(valueJson);
					break;
				case "framesDecoded":
					FramesDecoded = JsonSerializer.DeserializeLong(valueJson);
					break;
				case "framesDropped":
					FramesDropped = JsonSerializer.DeserializeLong(valueJson);
					break;
				case "framesCorrupted":
					FramesCorrupted = JsonSerializer.DeserializeLong(valueJson);
					break;
				case "framesEncoded":
					FramesEncoded = JsonSerializer.DeserializeLong(valueJson);
					break;
			}
		}

	}
}
