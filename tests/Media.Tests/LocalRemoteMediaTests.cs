/*
 * Tests drive the plug-in's local and remote media the way a page script would: Callback objects
 * stand in for event handlers and JsPromise objects for asynchronous results. The tests then check
 * states, events, sizes and pixel colours. Run and Until bound every wait to five seconds, so a
 * stalled plug-in fails the test instead of hanging it. Bars reduces one pixel row to eight
 * letters, so a drawn view (through ViewBars) and a grabbed RGBA frame (through FrameBars) are
 * compared the same way. Tests that create plug-ins call Destroy in a finally block, so capture
 * stops even when an assertion fails.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using VALMEBEX.LiveSwitch.ActiveX;
using VALMEBEX.LiveSwitch.WinForms;
using Xunit;

namespace VALMEBEX.LiveSwitch.Tests {
	public class LocalRemoteMediaTests {
		// A page's function: the plug-in invokes its default member.
		[DefaultMember("Invoke")]
		public class Callback {
			/// <summary>
			/// A concurrent queue lets the test read Count and Last while media events are still
			/// being added.
			/// </summary>
			public readonly ConcurrentQueue<object> Calls = new ConcurrentQueue<object>();
			public void Invoke() { Calls.Enqueue(null); }
			public void Invoke(object arg) { Calls.Enqueue(arg); }
			/// <summary>
			/// The three arguments are stored as one object array, so each call stays a single
			/// queue entry.
			/// </summary>
			public void Invoke(object a, object b, object c) { Calls.Enqueue(new[] { a, b, c }); }
		}

		// A page's promise: the plug-in calls resolve or reject.
		public class JsPromise {
			/// <summary>
			/// Both resolve and reject set this event, so a waiter learns only that the promise
			/// settled and must check Error to tell which happened.
			/// </summary>
			public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
			public object Result, Error;
			public void resolve(object value) { Result = value; Done.Set(); }
			public void reject(object error) { Error = error; Done.Set(); }
		}

		/// <summary>
		/// Hands a fresh promise to the call and waits up to 5000 ms for it to settle. It fails the
		/// test on a timeout or a rejection, and otherwise returns the resolved value.
		/// </summary>
		private static object Run(Action<JsPromise> call) {
			var promise = new JsPromise();
			call(promise);
			Assert.True(promise.Done.Wait(5000));
			Assert.Null(promise.Error);
			return promise.Result;
		}

		/// <summary>
		/// Polls the condition for at most 5000 ms and fails the test if it never becomes true.
		/// </summary>
		private static void Until(Func<bool> condition) {
			Assert.True(SpinWait.SpinUntil(condition, 5000));
		}

		// The eight colour bars across a row as letters (each channel on or off); the white bar
		// sweeping across covers too little of a bar to move its median.
		private static string Bars(int width, Func<int, Color> pixel) {
			var letters = "";
			for (var bar = 0; bar < 8; bar++) {
				// Each bar spans width/8 pixels with two pixels trimmed at each edge to avoid
				// blending at bar borders; for width 320, bar 1 samples x = 42 to 77, which is 36
				// pixels.
				var colours = Enumerable.Range(bar * width / 8 + 2, width / 8 - 4).Select(pixel).ToList();
				// A channel counts as on when its median over the bar, at index Count/2 of the
				// sorted values, is above 96.
				Func<Func<Color, int>, bool> on = channel => colours.Select(channel).OrderBy(v => v).ElementAt(colours.Count / 2) > 96;
				// Red adds 4, green 2 and blue 1; for example red and blue on with green off gives
				// index 5, the letter M.
				letters += "KBGCRMYW"[(on(c => c.R) ? 4 : 0) + (on(c => c.G) ? 2 : 0) + (on(c => c.B) ? 1 : 0)];
			}
			return letters;
		}

		private static string ViewBars(PluginVideoView view) {
			using (var bitmap = new Bitmap(view.Width, view.Height)) {
				// Draws the sink's control at the view's own size, so the letters reflect the
				// scaled picture rather than the raw video frame.
				view.Sink.View.DrawToBitmap(bitmap, new Rectangle(0, 0, view.Width, view.Height));
				return Bars(view.Width, x => bitmap.GetPixel(x, view.Height / 2));
			}
		}

		private static string FrameBars(string frameJson) {
			var frame = JObject.Parse(frameJson);
			Assert.Equal("RGBA", (string)frame["format"]);
			var rgba = Convert.FromBase64String((string)frame["dataBuffers"][0]);
			// Byte offset of the middle row; for a 640x480 frame it is 240 * 640 * 4 = 614400.
			// height/2 is taken first, so odd heights round down.
			var row = (int)frame["height"] / 2 * (int)frame["width"] * 4;
			// Reads R, G and B from each 4-byte pixel and ignores alpha.
			return Bars((int)frame["width"], x => Color.FromArgb(rgba[row + x * 4], rgba[row + x * 4 + 1], rgba[row + x * 4 + 2]));
		}

		private static PluginVideoView AttachedView(Action<int> attach) {
			var view = new PluginVideoView { Width = 320, Height = 240 };
			// The plug-in receives the view's handle as an int and renders into that window.
			attach(view.GetHandle());
			return view;
		}

		[Fact]
		public void CameraMediaStartsShowsAndStops() {
			var plugin = new PluginLocalMedia();
			plugin.Initialize(false, false, false);
			var view = AttachedView(plugin.AttachView);
			Callback audioStarted = new Callback(), videoStarted = new Callback(), videoStopped = new Callback(), sizes = new Callback(), levels = new Callback();
			plugin.SetOnAudioStarted(audioStarted);
			plugin.SetOnVideoStarted(videoStarted);
			plugin.SetOnVideoStopped(videoStopped);
			plugin.SetOnVideoSize(sizes);
			plugin.SetOnAudioLevel(levels);
			try {
				Run(p => plugin.Start(p));
				Assert.Equal((int)LocalMediaState.Started, plugin.GetState());
				Assert.Single(audioStarted.Calls);
				Assert.Single(videoStarted.Calls);
				// Waits for the 640-pixel video and more than two level events, so that Last below
				// reads a level from running audio.
				Until(() => view.GetVideoWidth() == 640 && levels.Calls.Count > 2);
				Assert.Equal(480, view.GetVideoHeight());
				Assert.Equal("{\"width\":640,\"height\":480}", sizes.Calls.Single());
				// The view's letters are the grabbed frame's letters in reverse order: the local
				// preview is drawn mirrored, while GrabVideoFrame returns the unmirrored image.
				Assert.Equal("KBRMGCYW", ViewBars(view));
				Assert.Equal("WYCGMRBK", FrameBars((string)Run(p => plugin.GrabVideoFrame(p))));
				Assert.InRange((double)levels.Calls.Last(), 0.17, 0.18);

				plugin.SetAudioMuted(true);
				// The first sleep lets level events that were already in flight arrive; the count
				// must then stay the same for 100 ms while muted.
				Thread.Sleep(50);
				var count = levels.Calls.Count;
				Thread.Sleep(100);
				Assert.Equal(count, levels.Calls.Count);

				var inputs = JArray.Parse((string)Run(p => plugin.GetVideoSourceInputs(p)));
				Assert.Equal("Test Pattern", (string)inputs.Single()["name"]);
				Run(p => plugin.ChangeVideoSourceInput(p, inputs[0].ToString()));
				Assert.Equal("{\"id\":\"test-pattern\",\"name\":\"Test Pattern\"}", plugin.GetVideoSourceInput());
				Assert.Equal("{\"id\":\"test-tone\",\"name\":\"Test Tone\"}", plugin.GetAudioSourceInput());

				Assert.Equal("[{\"bitrate\":32}]", plugin.GetAudioEncodings());
				Assert.Equal("{\"bitrate\":768,\"scale\":1}", plugin.GetVideoEncoding());
				plugin.SetVideoSimulcastDisabled(false);
				plugin.SetVideoSimulcastEncodingCount(2);
				plugin.SetVideoSimulcastDegradationPreference((int)VideoDegradationPreference.MaintainFramerate);
				// With simulcast on and two encodings, the second layer is at half scale and a
				// quarter of the bitrate: 768 becomes 192.
				Assert.Equal("[{\"bitrate\":768,\"scale\":1},{\"bitrate\":192,\"scale\":0.5}]", plugin.GetVideoEncodings());
				plugin.SetVideoEncodings("[{\"bitrate\":500,\"scale\":1}]");
				Assert.Equal("[{\"bitrate\":500,\"scale\":1}]", plugin.GetVideoEncodings());

				Run(p => plugin.Stop(p));
				Assert.Equal((int)LocalMediaState.Stopped, plugin.GetState());
				Assert.Single(videoStopped.Calls);
				var grab = new JsPromise();
				plugin.GrabVideoFrame(grab);
				// After Stop, a grab neither resolves nor rejects within 150 ms, unlike media
				// without video, which rejects at once.
				Assert.False(grab.Done.Wait(150));
			} finally {
				plugin.Destroy();
			}
		}

		[Fact]
		public void ScreenMediaCapturesTheScreenIntoItsView() {
			var plugin = new PluginLocalMedia();
			plugin.Initialize(true, false, true);
			var view = AttachedView(plugin.AttachView);
			// A lime window at the screen's top-left corner makes pixel (100, 100) of the primary
			// screen a known colour.
			var form = new Form { BackColor = Color.Lime, StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(0, 0, 200, 200) };
			form.Show();
			try {
				// Pumps messages so the form is painted before capture starts.
				Application.DoEvents();
				Run(p => plugin.Start(p));
				var screen = Screen.PrimaryScreen.Bounds;
				Until(() => view.GetVideoWidth() == screen.Width);
				Assert.Equal(screen.Height, view.GetVideoHeight());
				var frame = JObject.Parse((string)Run(p => plugin.GrabVideoFrame(p)));
				var rgba = Convert.FromBase64String((string)frame["dataBuffers"][0]);
				// Byte offset of pixel (100, 100) in a full-screen RGBA frame; for a screen 1920
				// pixels wide it is (100 * 1920 + 100) * 4 = 768400.
				var pixel = (100 * screen.Width + 100) * 4;
				Assert.Equal(new byte[] { 0, 255, 0 }, rgba.Skip(pixel).Take(3));
			} finally {
				form.Close();
				plugin.Destroy();
			}
		}

		[Fact]
		public void RemoteMediaDecodesWhatTheLocalEncodersSend() {
			var local = new PluginLocalMedia();
			local.Initialize(false, false, false);
			var remote = new PluginRemoteMedia();
			remote.Initialize(false, false);
			var view = AttachedView(remote.AttachView);
			var levels = new Callback();
			remote.SetOnAudioLevel(levels);
			// Links each local encoder output to every remote decoder input of an equivalent
			// format, so media flows straight from local to remote without a connection.
			foreach (var output in local.AudioTrack.Outputs) {
				foreach (var input in remote.AudioTrack.Inputs.Where(i => i.InputFormat.IsEquivalent(output.OutputFormat))) {
					output.AddOutput(input);
				}
			}
			foreach (var output in local.VideoTrack.Outputs) {
				foreach (var input in remote.VideoTrack.Inputs.Where(i => i.InputFormat.IsEquivalent(output.OutputFormat))) {
					output.AddOutput(input);
				}
			}
			try {
				Run(p => local.Start(p));
				Until(() => view.GetVideoWidth() == 640 && levels.Calls.Count > 5);
				// The remote view shows the same unmirrored order as the grabbed frame, unlike the
				// mirrored local preview.
				Assert.Equal("WYCGMRBK", ViewBars(view));
				Assert.Equal("WYCGMRBK", FrameBars((string)Run(p => remote.GrabVideoFrame(p))));
				Assert.InRange((double)levels.Calls.Last(), 0.15, 0.2);

				var outputs = (string)Run(p => remote.GetAudioSinkOutputs(p));
				Assert.Equal("[{\"id\":\"null-speaker\",\"name\":\"Null Speaker\"}]", outputs);
				Run(p => remote.ChangeAudioSinkOutput(p, JArray.Parse(outputs)[0].ToString()));
				Assert.Equal("{\"id\":\"null-speaker\",\"name\":\"Null Speaker\"}", remote.GetAudioSinkOutput());
				// The remote video offers no sink outputs, so the result is an empty JSON array.
				Assert.Equal("[]", (string)Run(p => remote.GetVideoSinkOutputs(p)));
			} finally {
				local.Destroy();
				remote.Destroy();
			}
		}

		// Left half red, right half blue.
		private static VideoFrame Halves(int width, int height) {
			var data = new byte[width * height * 4];
			for (var i = 0; i < width * height; i++) {
				// BGRA byte order puts red at offset 2 and blue at offset 0. Columns below width/2
				// get red, so a width of 20 gives red columns 0 to 9 and blue columns 10 to 19.
				data[i * 4 + (i % width < width / 2 ? 2 : 0)] = 255;
				data[i * 4 + 3] = 255;
			}
			return new VideoFrame(new VideoBuffer(width, height, DataBuffer.Wrap(data), VideoFormat.Bgra));
		}

		[Fact]
		public void ViewControlScalesMirrorsAndReportsResizes() {
			var view = new PluginVideoView { Width = 200, Height = 100 };
			var sink = new PictureBoxSink();
			view.Sink = sink;
			sink.View.Size = view.Size;
			var resized = new Callback();
			view.SetOnVideoResize(resized);
			Func<int, Color> pixel = x => {
				using (var bitmap = new Bitmap(200, 100)) {
					sink.View.DrawToBitmap(bitmap, new Rectangle(0, 0, 200, 100));
					return bitmap.GetPixel(x, 50);
				}
			};
			Assert.Equal(200, view.GetWidth());
			Assert.Equal(100, view.GetHeight());

			sink.ProcessFrame(Halves(20, 20));
			// A second frame of the same 20x20 size raises no second resize event, because resizes
			// are reported only when the dimensions change.
			sink.ProcessFrame(Halves(20, 20));
			Assert.Single(resized.Calls);
			Assert.Equal(20, view.GetVideoWidth());
			Assert.Equal((int)LayoutScale.Contain, view.GetViewScale());
			// Contain fits the 20x20 frame into 200x100 as a centred 100x100 square spanning x =
			// 50 to 149; x = 10 lands in the black side band, 60 on red and 140 on blue.
			Assert.Equal(new[] { Color.Black.ToArgb(), Color.Red.ToArgb(), Color.Blue.ToArgb() }, new[] { 10, 60, 140 }.Select(x => pixel(x).ToArgb()));

			view.SetViewScale((int)LayoutScale.Cover);
			// Cover scales the square to 200x200 and crops it top and bottom, so x = 10 falls on
			// the red left half.
			Assert.Equal(Color.Red.ToArgb(), pixel(10).ToArgb());
			view.SetViewScale((int)LayoutScale.Stretch);
			view.SetViewMirror(true);
			Assert.True(view.GetViewMirror());
			// Stretch fills the whole width, and mirroring swaps the sides, so blue is on the left
			// and red on the right.
			Assert.Equal(new[] { Color.Blue.ToArgb(), Color.Red.ToArgb() }, new[] { 10, 190 }.Select(x => pixel(x).ToArgb()));

			// A 40x20 frame changes the width only, yet it still counts as a resize.
			sink.ProcessFrame(Halves(40, 20));
			Assert.Equal(2, resized.Calls.Count);
			Assert.Equal(20, view.GetVideoHeight());
		}

		private class NoVp8Media : LocalCameraMedia {
			public NoVp8Media() : base(true, false, null) { }
			/// <summary>
			/// Returning null from the factory makes the media leave VP8 out of its outputs instead
			/// of adding a null encoder.
			/// </summary>
			protected override VideoEncoder CreateVp8Encoder() { return null; }
		}

		[Fact]
		public void CodecWhoseFactoryGivesNullIsNotOffered() {
			var full = new LocalCameraMedia(true, false, null);
			var noVp8 = new NoVp8Media();
			Assert.Equal(new[] { "VP8" }, full.VideoTrack.Outputs.Select(o => o.OutputFormat.Name));
			Assert.Empty(noVp8.VideoTrack.Outputs);
			// The preview sink is created even when no encoder is.
			Assert.NotNull(noVp8.ViewSink);
			full.Destroy();
			noVp8.Destroy();
		}

		[Fact]
		public void StateRulesAndErrors() {
			var plugin = new PluginLocalMedia();
			// These arguments give media without video, as the grab rejection below shows.
			plugin.Initialize(false, true, false);
			var destroyed = new Callback();
			plugin.SetOnAudioDestroyed(destroyed);
			// Stopping media that never started resolves and leaves the state at New.
			Run(p => plugin.Stop(p));
			Assert.Equal((int)LocalMediaState.New, plugin.GetState());

			var grab = new JsPromise();
			plugin.GrabVideoFrame(grab);
			// The rejection is checked without waiting, so it happens synchronously inside
			// GrabVideoFrame.
			Assert.Equal("Media has no video.", grab.Error);

			plugin.Destroy();
			Assert.Single(destroyed.Calls);
			var start = new JsPromise();
			plugin.Start(start);
			// After Destroy, Start rejects at once and the state stays Destroyed.
			Assert.Equal("Local media is destroyed.", start.Error);
			Assert.Equal((int)LocalMediaState.Destroyed, plugin.GetState());
		}
	}
}
