/*
 * Adds five RTCP feedback counters and an optional track snapshot to the base stats. It writes
 * them under camelCase keys, reads them back and compares them for subclasses. Both serialization
 * methods call the base first, so the base keys come along.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// Base for the sender and receiver snapshots: the RTCP feedback counters and the track.
	/// </summary>
	public abstract class MediaComponentStats : BaseStats {
		public long NackCount { get; internal set; }

		public long PliCount { get; internal set; }

		public long FirCount { get; internal set; }

		public long LrrCount { get; internal set; }

		public long SliCount { get; internal set; }

		public MediaTrackStats Track { get; internal set; }

		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			// The counters are always written, even when zero.
			jsonObject["nackCount"] = JsonSerializer.SerializeLong(NackCount);
			jsonObject["pliCount"] = JsonSerializer.SerializeLong(PliCount);
			jsonObject["firCount"] = JsonSerializer.SerializeLong(FirCount);
			jsonObject["lrrCount"] = JsonSerializer.SerializeLong(LrrCount);
			jsonObject["sliCount"] = JsonSerializer.SerializeLong(SliCount);
			// With no track the key is left out, so reading that JSON leaves Track null.
			if (Track != null) {
				jsonObject["track"] = MediaTrackStats.ToJson(Track);
			}
		}

		protected override void DeserializeProperties(string key, string valueJson) {
			// The switch ignores keys it does not know, leaving them to the base.
			base.DeserializeProperties(key, valueJson);
			switch (key) {
				case "nackCount":
					// .Value makes a JSON null counter throw InvalidOperationException. A missing
					// key leaves the counter at 0.
					NackCount = JsonSerializer.DeserializeLong(valueJson).Value;
					break;
				case "pliCount":
					PliCount = JsonSerializer.DeserializeLong(valueJson).Value;
					break;
				case "firCount":
					FirCount = JsonSerializer.DeserializeLong(valueJson).Value;
					break;
				case "lrrCount":
					LrrCount = JsonSerializer.DeserializeLong(valueJson).Value;
					break;
				case "sliCount":
					SliCount = JsonSerializer.DeserializeLong(valueJson).Value;
					break;
				case "track":
					// The nested object arrives as raw JSON text for MediaTrackStats to parse.
					Track = MediaTrackStats.FromJson(valueJson);
					break;
			}
		}

		/// <summary>
		/// Equivalent when the counters match and the tracks are both null or equivalent.
		/// </summary>
		protected bool IsEquivalentComponent(MediaComponentStats instance) {
			return instance != null
				&& instance.NackCount == NackCount
				&& instance.PliCount == PliCount
				&& instance.FirCount == FirCount
				&& instance.LrrCount == LrrCount
				&& instance.SliCount == SliCount
				&& (instance.Track == null ? Track == null : instance.Track.IsEquivalent(Track));
		}
	}
}
