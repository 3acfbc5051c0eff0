/*
 * Drives the plug-in's classes from a desktop window the way a page's script would, with two peers
 * in one process. Main builds the form and, on Load, makes peers A and B, links each to the other
 * and has A start the call. The offer, the answer and the ICE candidates then pass straight
 * between the two connections through JsPromise and JsFunction callbacks. JsArray builds objects
 * shaped like a script array to carry lists of handles. The window closes after the given seconds
 * unless --stay is passed, and closing it closes both peers.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using VALMEBEX.LiveSwitch.ActiveX;

namespace PluginHost {
	/// <summary>
	/// Does a web page's part for the plug-in: makes its objects, hands them handles and
	/// JavaScript-like values, and connects two peers in one window. Usage:
	/// PluginHost.exe [seconds to run, default 15] [--stay]
	/// </summary>
	public static class Program {
		[STAThread]
		public static void Main(string[] args) {
			// A missing or non-numeric first argument gives 15, so "PluginHost.exe 30" runs for 30
			// seconds, while "PluginHost.exe --stay" fails the parse, keeps 15 and then starts no
			// timer.
			var seconds = args.Length > 0 && int.TryParse(args[0], out var s) ? s : 15;
			// Looked up anywhere in the arguments, so it may come before or after the seconds.
			var stay = Array.IndexOf(args, "--stay") >= 0;
			Application.EnableVisualStyles();
			var form = new Form { Text = "Plug-in host: two peers", ClientSize = new Size(660, 560), BackColor = Color.DimGray };
			Peer a = null, b = null;
			// Both peers must exist before the Other links are set, and the links must be set
			// before Call, because the offer, answer and candidate callbacks reach the other side
			// through Other.
			form.Load += (sender, e) => {
				Print("Loader", "loaded: " + new PluginLoader().GetIsLoaded());
				a = new Peer("A", form, 10);
				b = new Peer("B", form, 290);
				a.Other = b;
				b.Other = a;
				// Only A makes an offer; B takes the answering part through Answer.
				a.Call();
				if (!stay) {
					// The interval is in milliseconds, so the default 15 becomes 15000.
					var timer = new System.Windows.Forms.Timer { Interval = seconds * 1000 };
					timer.Tick += (t, te) => form.Close();
					timer.Start();
				}
			};
			form.FormClosing += (sender, e) => {
				a.Close();
				b.Close();
			};
			Application.Run(form);
		}

		/// <summary>
		/// Lock for Print, so each console line is written whole when callbacks print at the same
		/// time.
		/// </summary>
		private static readonly object _Console = new object();

		public static void Print(string who, string what) {
			lock (_Console) {
				// Each line starts with the local time to the millisecond and the speaker in
				// brackets, as in "[A] created offer".
				Console.WriteLine("{0:HH:mm:ss.fff} [{1}] {2}", DateTime.Now, who, what);
			}
		}
	}

	/// <summary>
	/// One side of the call, with a local and a remote view.
	/// </summary>
	public class Peer {
		private readonly string _Name;
		private readonly PluginLocalMedia _Local = new PluginLocalMedia();
		private readonly PluginRemoteMedia _Remote = new PluginRemoteMedia();
		private readonly PluginDataChannel _Channel = new PluginDataChannel();
		private readonly PluginConnection _Connection = new PluginConnection();
		/// <summary>
		/// When a remote audio level was last printed; it starts at DateTime.MinValue, so the first
		/// level always prints.
		/// </summary>
		private DateTime _LastLevel;

		public Peer Other { get; set; }

		/// <summary>
		/// Wires one side in dependency order: views, then local and remote media attached to them,
		/// then audio and video streams built from the two media handles, a data stream from the
		/// channel's handle, and last the connection from the three stream handles and its
		/// callbacks.
		/// </summary>
		public Peer(string name, Form form, int top) {
			_Name = name;
			var localView = View(form, 10, top, name + " local");
			var remoteView = View(form, 340, top, name + " remote");
			// All three flags are false: audio and video stay enabled, with no screen share.
			_Local.Initialize(false, false, false);
			_Local.AttachView(localView.GetHandle());
			_Remote.Initialize(false, false);
			_Remote.AttachView(remoteView.GetHandle());
			_Remote.SetOnVideoSize(new JsFunction(args => Print("remote video size " + args[0])));
			_Remote.SetOnAudioLevel(new JsFunction(args => {
				// Throttles the level callback to at most one printed line per second.
				if ((DateTime.Now - _LastLevel).TotalSeconds >= 1) {
					_LastLevel = DateTime.Now;
					Print(string.Format("remote audio level {0:0.000}", args[0]));
				}
			}));
			_Local.Start(new JsPromise(result => Print("local media started"), Fail));

			var audio = new PluginAudioStream();
			audio.Initialize(_Local.GetHandle(), _Remote.GetHandle());
			var video = new PluginVideoStream();
			video.Initialize(_Local.GetHandle(), _Remote.GetHandle());
			// Label "chat", ordered delivery, empty subprotocol.
			_Channel.Initialize("chat", true, "");
			_Channel.SetOnReceive(new JsFunction(args => Print(string.Format("data channel received \"{0}\" from connection {1}", args[0], args[1]))));
			var data = new PluginDataStream();
			// One handle gives an object whose length is 1 and whose "0" property holds that
			// handle.
			data.Initialize(JsArray.Of(_Channel.GetHandle()));

			_Connection.Initialize(JsArray.Of(audio.GetHandle(), video.GetHandle(), data.GetHandle()));
			_Connection.SetOnStateChange(new JsFunction(args => {
				Print("connection state " + (VALMEBEX.LiveSwitch.ConnectionState)args[0]);
				// Sends the greeting whenever the state value is 3, whose name the line above
				// prints; each peer sends its own.
				if ((int)args[0] == 3) {
					_Channel.PrepareAndSendString("Hello from " + _Name, new JsPromise(r => Print("data channel message sent"), Fail));
				}
			}));
			_Connection.SetOnSignallingStateChange(new JsFunction(args => Print("signalling state " + (VALMEBEX.LiveSwitch.SignallingState)args[0])));
			_Connection.SetOnIceConnectionStateChange(new JsFunction(args => Print("ICE connection state " + (VALMEBEX.LiveSwitch.IceConnectionState)args[0])));
			_Connection.SetOnLocalCandidate(new JsFunction(args => {
				Print("local candidate " + args[0]);
				// The candidate string goes directly to the other peer's connection instead of
				// through a signalling server; success needs no action.
				Other._Connection.AddRemoteCandidate((string)args[0], new JsPromise(r => { }, Fail));
			}));
		}

		/// <summary>
		/// Adds a caption at (left, top) and a 310 by 232 view 20 pixels below it, so left 340 and
		/// top 290 put B's remote view at (340, 310).
		/// </summary>
		private static PluginVideoView View(Form form, int left, int top, string caption) {
			form.Controls.Add(new System.Windows.Forms.Label { Text = caption, Left = left, Top = top, Width = 310, ForeColor = Color.White });
			var view = new PluginVideoView { Left = left, Top = top + 20, Width = 310, Height = 232 };
			form.Controls.Add(view);
			return view;
		}

		// The offer/answer exchange a page's signalling would carry.
		public void Call() {
			// A creates an offer and sets it as its local description, then B sets it as remote,
			// creates an answer and sets that as local, and A sets the answer as remote; each step
			// starts only in the previous step's resolve.
			_Connection.CreateOffer(new JsPromise(offer => {
				Print("created offer");
				_Connection.SetLocalDescription((string)offer, new JsPromise(r => Other.Answer((string)offer), Fail));
			}, Fail));
		}

		private void Answer(string offer) {
			_Connection.SetRemoteDescription(offer, new JsPromise(r => _Connection.CreateAnswer(new JsPromise(answer => {
				Print("created answer");
				_Connection.SetLocalDescription((string)answer, new JsPromise(s => Other._Connection.SetRemoteDescription((string)answer, new JsPromise(t => { }, Fail)), Fail));
			}, Fail)), Fail));
		}

		/// <summary>
		/// The connection closes before the media it streams are destroyed.
		/// </summary>
		public void Close() {
			_Connection.Close();
			_Local.Destroy();
			_Remote.Destroy();
		}

		private void Print(string what) {
			Program.Print(_Name, what);
		}

		/// <summary>
		/// Reject handler for every promise here; it only logs, so a failed step just ends its
		/// chain.
		/// </summary>
		private void Fail(object error) {
			Print("error: " + error);
		}
	}

	/// <summary>
	/// A page's function: the plug-in invokes its default member.
	/// </summary>
	[DefaultMember("Invoke")]
	public class JsFunction {
		private readonly Action<object[]> _Body;

		public JsFunction(Action<object[]> body) {
			_Body = body;
		}

		/// <summary>
		/// The overloads cover zero to three arguments, packed in call order, so a two-argument
		/// callback such as the data channel's receive sees them as args[0] and args[1].
		/// </summary>
		public void Invoke() { _Body(new object[0]); }
		public void Invoke(object a) { _Body(new[] { a }); }
		public void Invoke(object a, object b) { _Body(new[] { a, b }); }
		public void Invoke(object a, object b, object c) { _Body(new[] { a, b, c }); }
	}

	/// <summary>
	/// A page's promise: the plug-in calls resolve or reject.
	/// </summary>
	public class JsPromise {
		private readonly Action<object> _Resolve, _Reject;

		public JsPromise(Action<object> resolve, Action<object> reject) {
			_Resolve = resolve;
			_Reject = reject;
		}

		/// <summary>
		/// Lower-case to match a script promise's resolve and reject, the names the plug-in calls.
		/// </summary>
		public void resolve(object value) { _Resolve(value); }
		public void reject(object error) { _Reject(error); }
	}

	/// <summary>
	/// A page's array: a "length" and members named "0", "1", ..., which C# cannot name, so the
	/// type is built at run time.
	/// </summary>
	public static class JsArray {
		/// <summary>
		/// One run-only dynamic assembly for the whole process; every Of call adds a new type to
		/// it.
		/// </summary>
		private static readonly ModuleBuilder Module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("JsArrays"), AssemblyBuilderAccess.Run).DefineDynamicModule("JsArrays");
		/// <summary>
		/// Numbers the types so each name is unique: JsArray1, JsArray2 and so on.
		/// </summary>
		private static int _Count;

		public static object Of(params int[] values) {
			// Module and _Count are shared, so type creation is serialized.
			lock (Module) {
				var type = Module.DefineType("JsArray" + ++_Count, TypeAttributes.Public);
				// Starting at -1 makes the first property "length"; for example, Of(7, 9) yields
				// length 2, "0" as 7 and "1" as 9.
				for (var i = -1; i < values.Length; i++) {
					var name = i < 0 ? "length" : i.ToString();
					var getter = type.DefineMethod("get_" + name, MethodAttributes.Public | MethodAttributes.SpecialName, typeof(int), Type.EmptyTypes);
					var il = getter.GetILGenerator();
					// Each value is baked into its getter's IL as a constant, so the object has no
					// fields to change.
					il.Emit(OpCodes.Ldc_I4, i < 0 ? values.Length : values[i]);
					il.Emit(OpCodes.Ret);
					// Only a getter is attached, so every property is read-only.
					type.DefineProperty(name, PropertyAttributes.None, typeof(int), null).SetGetMethod(getter);
				}
				// CreateType finishes the type before an instance can be made with its
				// parameterless constructor.
				return Activator.CreateInstance(type.CreateType());
			}
		}
	}
}
