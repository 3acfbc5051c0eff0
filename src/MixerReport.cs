/*
 * Describes a mixer's state, its input and output formats, and its output size and frame rate as
 * nullable values that serialize to JSON through the Info base class's dictionary mechanism.
 * Nested formats are written as FormatInfo JSON text under their own keys and rebuilt with
 * FormatInfo.FromJson on read.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	public class MixerReport : Info {

		public bool? Disabled { get; set; }
		public FormatInfo InputFormat { get; set; }
		public FormatInfo OutputFormat { get; set; }
		public int? OutputWidth { get; set; }
		public int? OutputHeight { get; set; }
		public int? OutputFrameRate { get; set; }

		/// <summary>
		/// Only null is skipped, so a report can carry just the fields that are set, while a false
		/// Disabled or a zero width is still written because neither is null.
		/// </summary>
		protected override void SerializeProperties(Dictionary<string, string> jsonObject) {
			base.SerializeProperties(jsonObject);
			if (this.Disabled != null) {
				jsonObject["disabled"] = JsonSerializer.SerializeBoolean(this.Disabled);
			}
			if (this.InputFormat != null) {
				jsonObject["inputFormat"] = FormatInfo.ToJson(this.InputFormat);
			}
			if (this.OutputFormat != null) {
				jsonObject["outputFormat"] = FormatInfo.ToJson(this.OutputFormat);
			}
			if (this.OutputWidth != null) {
				jsonObject["outputWidth"] = JsonSerializer.SerializeInteger(this.OutputWidth);
			}
			if (this.OutputHeight != null) {
				jsonObject["outputHeight"] = JsonSerializer.SerializeInteger(this.OutputHeight);
			}
			if (this.OutputFrameRate != null) {
				jsonObject["outputFrameRate"] = JsonSerializer.SerializeInteger(this.OutputFrameRate);
			}
		}

		/// <summary>
		/// Each key is decoded with the reader that matches its writer in SerializeProperties, so
		/// the two switches must list the same key spellings.
		/// </summary>
		protected override void DeserializeProperties(string key, string valueJson) {
			base.DeserializeProperties(key, valueJson);
			switch (key) {
				case "disabled":
					this.Disabled = JsonSerializer.DeserializeBoolean(valueJson);
					break;
				case "inputFormat":
					this.InputFormat = FormatInfo.FromJson(valueJson);
					break;
				case "outputFormat":
					this.OutputFormat = FormatInfo.FromJson(valueJson);
					break;
				case "outputWidth":
					this.OutputWidth = JsonSerializer.DeserializeInteger(valueJson);
					break;
				case "outputHeight":
					this.OutputHeight = JsonSerializer.DeserializeInteger(valueJson);
					break;
				case "outputFrameRate":
					this.OutputFrameRate = JsonSerializer.DeserializeInteger(valueJson);
					break;
			}
		}

	}
}
