/*
 * Holds a width and a height in pixels and gives them either as text or as a JSON object of
 * integers.
 */
using System.Collections.Generic;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A width and a height in pixels.
	/// </summary>
	public class Size {
		public int Width { get; set; }

		public int Height { get; set; }

		public Size(int width, int height) {
			Width = width;
			Height = height;
		}

		public override string ToString() {
			// For example, a Width of 1280 and a Height of 720 give "1280x720".
			return string.Format("{0}x{1}", Width.ToString(), Height.ToString());
		}

		public string ToJson() {
			return ToJson(this);
		}

		public static string ToJson(Size size) {
			// The keys are "width" and "height", both written as JSON integers.
			return JsonSerializer.SerializeObject(size, (s, jsonObject) => {
				jsonObject["width"] = JsonSerializer.SerializeInteger(s.Width);
				jsonObject["height"] = JsonSerializer.SerializeInteger(s.Height);
			});
		}
	}
}
