namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A rectangle in a video layout: its top-left corner and its size in pixels.
	/// </summary>
	public class LayoutFrame {
		public int X { get; private set; }

		public int Y { get; private set; }

		public int Width { get; private set; }

		public int Height { get; private set; }

		public LayoutFrame(int x, int y, int width, int height) {
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}
	}
}
