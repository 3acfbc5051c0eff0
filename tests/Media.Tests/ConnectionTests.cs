/*
 * Drives the ActiveX plug-in objects the way a page script would, and also the connection classes
 * directly, to check calls, data channels and negotiation. PluginPeer builds one side from plug-in
 * objects that refer to each other by handle, passing arrays as emitted types that have a length
 * and numbered properties. Connect runs the offer, answer and candidate exchange between two
 * peers, then waits for the connection, channel and audio stream to connect. ConnectedPeers is a
 * class fixture, so all ConnectionTests share one connected pair and see each other's traffic.
 * ConnectionRuleTests builds fresh peers or Connection objects in each test to cover timeouts,
 * failures, handle checks, object safety and SDP rules.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using Newtonsoft.Json.Linq;
using VALMEBEX.LiveSwitch.ActiveX;
using Xunit;
using Callback = VALMEBEX.LiveSwitch.Tests.LocalRemoteMediaTests.Callback;
using JsPromise = VALMEBEX.LiveSwitch.Tests.LocalRemoteMediaTests.JsPromise;

namespace VALMEBEX.LiveSwitch.Tests {
	// One side of a call as a page builds it from the plug-in's objects.
	public class PluginPeer : IDisposable {
		/// <summary>
		/// One run-only dynamic module holds every emitted array type.
		/// </summary>
		private static readonly ModuleBuilder Module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("JsArrays"), AssemblyBuilderAccess.Run).DefineDynamicModule("JsArrays");
		/// <summary>
		/// Counter that gives each emitted type a unique name.
		/// </summary>
		private static int _Arrays;

		public readonly PluginLocalMedia Local = new PluginLocalMedia();
		public readonly PluginRemoteMedia Remote = new PluginRemoteMedia();
		public readonly PluginAudioStream Audio = new PluginAudioStream();
		public readonly PluginVideoStream Video = new PluginVideoStream();
		public readonly PluginDataChannel Channel = new PluginDataChannel();
		public readonly PluginDataStream Data = new PluginDataStream();
		public readonly PluginConnection Connection = new PluginConnection();
		/// <summary>
		/// Each Callback records the arguments of the plug-in's calls: connection states,
		/// signalling states, local candidates, received messages, remote audio levels and remote
		/// video sizes.
		/// </summary>
		public readonly Callback States = new Callback(), Signalling = new Callback(), Candidates = new Callback(), Received = new Callback(), RemoteLevels = new Callback(), RemoteSizes = new Callback();

		public PluginPeer(string label = "chat") {
			// Media objects are initialised first because streams are built from their handles,
			// the data stream from the channel's handle and the connection from the three streams'
			// handles.
			Local.Initialize(false, false, false);
			Remote.Initialize(false, false);
			Audio.Initialize(Local.GetHandle(), Remote.GetHandle());
			Video.Initialize(Local.GetHandle(), Remote.GetHandle());
			Channel.Initialize(label, true, "");
			Data.Initialize(JsArray(Channel.GetHandle()));
			Connection.Initialize(JsArray(Audio.GetHandle(), Video.GetHandle(), Data.GetHandle()));
			Connection.SetOnStateChange(States);
			Connection.SetOnSignallingStateChange(Signalling);
			Connection.SetOnLocalCandidate(Candidates);
			Channel.SetOnReceive(Received);
			Remote.SetOnAudioLevel(RemoteLevels);
			Remote.SetOnVideoSize(RemoteSizes);
			// Local media is started last, after every callback is attached, and the constructor
			// waits on its promise.
			Run(p => Local.Start(p));
		}

		// A page's array: a length and members named "0", "1", ...
		public static object JsArray(params int[] values) {
			lock (Module) {
				// Each call defines a new type, so arrays with equal values are still distinct
				// types; the lock serialises definition on the shared module.
				return Activator.CreateInstance(DefineArray(values));
			}
		}

		private static Type DefineArray(int[] values) {
			var type = Module.DefineType("JsArray" + Interlocked.Increment(ref _Arrays), TypeAttributes.Public);
			// Index -1 makes the length property; indexes from 0 make properties named "0", "1"
			// and so on.
			for (var i = -1; i < values.Length; i++) {
				var name = i < 0 ? "length" : i.ToString();
				var getter = type.DefineMethod("get_" + name, MethodAttributes.Public | MethodAttributes.SpecialName, typeof(int), Type.EmptyTypes);
				var il = getter.GetILGenerator();
				// Each getter just loads a constant int and returns it, so the array's values are
				// fixed in the type.
				il.Emit(OpCodes.Ldc_I4, i < 0 ? values.Length : values[i]);
				il.Emit(OpCodes.Ret);
				type.DefineProperty(name, PropertyAttributes.None, typeof(int), null).SetGetMethod(getter);
			}
			return type.CreateType();
		}

		/// <summary>
		/// Hands the call a fresh promise, waits up to five seconds for it to settle, fails on any
		/// error and returns the result as a string.
		/// </summary>
		public static string Run(Action<JsPromise> call) {
			var promise = new JsPromise();
			call(promise);
			Assert.True(promise.Done.Wait(5000));
			Assert.Null(promise.Error);
			return (string)promise.Result;
		}

		public static void Until(Func<bool> condition) {
			// Polls the condition for up to ten seconds and fails the test if it never holds.
			Assert.True(SpinWait.SpinUntil(condition, 10000));
		}

		// Offer, answer and trickled candidates, as a page's signalling hands them across, the
		// answer after the given delay.
		public static void Connect(PluginPeer offerer, PluginPeer answerer, int answerDelay = 0) {
			// Candidates are forwarded in each direction as soon as they are gathered, which can
			// happen before both descriptions are set; the promises from AddRemoteCandidate are
			// not awaited.
			offerer.Connection.SetOnLocalCandidate(new Forward(c => answerer.Connection.AddRemoteCandidate(c, new JsPromise())));
			answerer.Connection.SetOnLocalCandidate(new Forward(c => offerer.Connection.AddRemoteCandidate(c, new JsPromise())));
			// The offerer sets its offer before the answerer sees it, and the answerer sets its
			// own answer before the offerer receives it.
			var offer = Run(p => offerer.Connection.CreateOffer(p));
			Run(p => offerer.Connection.SetLocalDescription(offer, p));
			Run(p => answerer.Connection.SetRemoteDescription(offer, p));
			var answer = Run(p => answerer.Connection.CreateAnswer(p));
			Run(p => answerer.Connection.SetLocalDescription(answer, p));
			// A delay here leaves the answerer waiting with its answer set while the offerer has
			// none yet.
			Thread.Sleep(answerDelay);
			Run(p => offerer.Connection.SetRemoteDescription(answer, p));
			// Waits in turn for both connections, then both channels, then both audio streams to
			// report Connected.
			Until(() => offerer.Connection.Connection.State == ConnectionState.Connected && answerer.Connection.Connection.State == ConnectionState.Connected);
			Until(() => offerer.Channel.Channel.State == DataChannelState.Connected && answerer.Channel.Channel.State == DataChannelState.Connected);
			Until(() => offerer.Audio.Stream.State == StreamState.Connected && answerer.Audio.Stream.State == StreamState.Connected);
		}

		/// <summary>
		/// DefaultMember lets a host that calls the object's default member reach Invoke, with the
		/// candidate text as the single argument.
		/// </summary>
		[DefaultMember("Invoke")]
		public class Forward {
			private readonly Action<string> _Action;
			public Forward(Action<string> action) { _Action = action; }
			public void Invoke(object arg) { _Action((string)arg); }
		}

		public void Dispose() {
			// Closes the connection before tearing down the media it uses.
			Connection.Close();
			Local.Destroy();
			Remote.Destroy();
		}
	}

	public class ConnectedPeers : IDisposable {
		/// <summary>
		/// Both peers use the default label "chat", unlike the mismatched labels in
		/// ConnectionRuleTests.
		/// </summary>
		public readonly PluginPeer A = new PluginPeer(), B = new PluginPeer();

		// A sends as soon as it is connected, which may be a moment before B is.
		public ConnectedPeers() {
			// Subscribed before Connect, so the handler is in place when A reaches Connected.
			A.Connection.Connection.OnStateChange += c => {
				if (c.State == ConnectionState.Connected) {
					// The "first" message is sent with nothing awaiting its result, yet it must
					// still arrive as B's first received call.
					A.Channel.Channel.PrepareAndSendMessage("first", new Promise<object>());
				}
			};
			PluginPeer.Connect(A, B);
		}

		public void Dispose() {
			A.Dispose();
			B.Dispose();
		}
	}

	/// <summary>
	/// All tests share one ConnectedPeers, so the counts and orders they check include what the
	/// other tests sent.
	/// </summary>
	public class ConnectionTests : IClassFixture<ConnectedPeers> {
		private readonly PluginPeer A, B;

		public ConnectionTests(ConnectedPeers peers) {
			A = peers.A;
			B = peers.B;
		}

		private static int[] Ints(Callback callback) {
			// State callbacks pass boxed ints.
			return callback.Calls.Select(c => (int)c).ToArray();
		}

		[Fact]
		public void PeersReachConnectedWithStatesAndSignallingInOrder() {
			// Waits for three state changes on both sides before comparing the full lists.
			PluginPeer.Until(() => A.States.Calls.Count >= 3 && B.States.Calls.Count >= 3);
			// Enum values are compared as ints, the form in which the plug-in passes them to
			// callbacks.
			var states = new[] { ConnectionState.Initializing, ConnectionState.Connecting, ConnectionState.Connected }.Select(s => (int)s);
			Assert.Equal(states, Ints(A.States));
			Assert.Equal(states, Ints(B.States));
			// The offerer passes through HaveLocalOffer and the answerer through HaveRemoteOffer
			// before both reach Stable.
			Assert.Equal(new[] { SignallingState.HaveLocalOffer, SignallingState.Stable }.Select(s => (int)s), Ints(A.Signalling));
			Assert.Equal(new[] { SignallingState.HaveRemoteOffer, SignallingState.Stable }.Select(s => (int)s), Ints(B.Signalling));
			Assert.Equal(StreamState.Connected, A.Audio.Stream.State);
		}

		[Fact]
		public void DataChannelsCarryTextAndBytesWithTheSendersId() {
			var sent = new JsPromise();
			A.Channel.PrepareAndSendString("hello", sent);
			Assert.True(sent.Done.Wait(1000));
			// Bytes cross the plug-in as base64 text; 1, 2, 3 encodes as AQID.
			B.Channel.PrepareAndSendBytes(Convert.ToBase64String(new byte[] { 1, 2, 3 }), new JsPromise());
			PluginPeer.Until(() => B.Received.Calls.Count > 0 && A.Received.Calls.Count > 0);
			// B must end up with exactly the fixture's "first" and this test's "hello".
			PluginPeer.Until(() => B.Received.Calls.Count == 2);
			// Each received call carries the message, the sender's connection id and a binary
			// flag.
			Assert.Equal(new object[] { "first", A.Connection.GetId(), false }, (object[])B.Received.Calls.First());
			Assert.Equal(new object[] { "hello", A.Connection.GetId(), false }, (object[])B.Received.Calls.Last());
			Assert.Equal(new object[] { "AQID", B.Connection.GetId(), true }, (object[])A.Received.Calls.First());
		}

		[Fact]
		public void CameraAndToneReachTheOtherSide() {
			// Waits for a reported remote video size and a remote audio level above 0.1 before
			// checking them.
			PluginPeer.Until(() => B.RemoteSizes.Calls.Any() && B.RemoteLevels.Calls.Any(l => (double)l > 0.1));
			// The size arrives as JSON text.
			Assert.Equal("{\"width\":640,\"height\":480}", B.RemoteSizes.Calls.Last());
			PluginPeer.Until(() => A.RemoteLevels.Calls.Any(l => (double)l > 0.1));
		}
	}

	public class ConnectionRuleTests {
		[Fact]
		public void SlowAnswerUnknownLabelTooLargeAndClosedChannel() {
			// The peers use different channel labels; the test ends by showing that b receives
			// nothing.
			using (PluginPeer a = new PluginPeer("one"), b = new PluginPeer("two")) {
				// The answer is delayed by 500 ms, yet the connection must still form.
				PluginPeer.Connect(a, b, 500);
				var sent = new JsPromise();
				a.Channel.PrepareAndSendString("lost", sent);
				Assert.True(sent.Done.Wait(1000));
				// Sending on a channel the other side lacks still succeeds for the sender.
				Assert.Null(sent.Error);
				var large = new JsPromise();
				// A 65001-character string is refused, with an error containing "larger".
				a.Channel.PrepareAndSendString(new string('x', 65001), large);
				Assert.Contains("larger", (string)large.Error);
				a.Connection.Close();
				// Closing a must close b's channel and leave Closed as b's last connection state.
				PluginPeer.Until(() => b.Channel.Channel.State == DataChannelState.Closed && (int)b.States.Calls.Last() == (int)ConnectionState.Closed);
				var refused = new JsPromise();
				// Sending on the closed channel fails with an error naming the Closed state.
				b.Channel.PrepareAndSendString("late", refused);
				Assert.Contains("Closed", (string)refused.Error);
				Assert.Empty(b.Received.Calls);
				Assert.Equal((int)ConnectionState.Closed, b.States.Calls.Last());
			}
		}

		[Fact]
		public void UnansweredOfferTimesOutAndUnansweredChecksFail() {
			using (var a = new PluginPeer()) {
				// With a 300 ms timeout and no answer, the connection goes Initializing, Failing,
				// Failed, and its error says it timed out.
				a.Connection.SetTimeout(300);
				var offer = PluginPeer.Run(p => a.Connection.CreateOffer(p));
				PluginPeer.Run(p => a.Connection.SetLocalDescription(offer, p));
				PluginPeer.Until(() => a.States.Calls.Count == 3);
				Assert.Equal(new object[] { (int)ConnectionState.Initializing, (int)ConnectionState.Failing, (int)ConnectionState.Failed }, a.States.Calls);
				Assert.Contains("timed out", a.Connection.GetError());
			}

			// The answerer is gone before the checks start: every check goes unanswered, and the
			// connection fails well before its timeout.
			var offerer = Offerer(new AudioStream(null, null), new DataStream(new DataChannel[0]));
			var gone = Offerer(new AudioStream(null, null), new DataStream(new DataChannel[0]));
			// CreateOffer and CreateAnswer results are passed on inside Then, and errors are
			// rethrown.
			offerer.CreateOffer().Then(o => { offerer.SetLocalDescription(o); gone.SetRemoteDescription(o); }, e => { throw e; });
			Candidate candidate = null;
			// The second handler argument is the local candidate; it is kept to hand to the
			// offerer later.
			gone.OnLocalCandidate += (c, local) => candidate = local;
			gone.CreateAnswer().Then(answer => { gone.SetLocalDescription(answer); offerer.SetRemoteDescription(answer); }, e => { throw e; });
			PluginPeer.Until(() => candidate != null);
			// Closing the answerer before its candidate reaches the offerer leaves every check
			// from the offerer unanswered.
			gone.Close();
			offerer.AddRemoteCandidate(candidate);
			// The connection fails on the unanswered checks rather than on the timeout.
			PluginPeer.Until(() => offerer.State == ConnectionState.Failed);
			Assert.Equal("No candidate pair answered its checks.", offerer.Error.Message);
		}

		[Fact]
		public void PluginTakesBackOnlyItsLiveHandlesAndIsSafeOnlyAsTheHostAsks() {
			var channel = new PluginDataChannel();
			channel.Initialize("chat", true, "");
			// A connection accepts only stream handles, so a channel handle in its array throws.
			Assert.Throws<ArgumentException>(() => new PluginConnection().Initialize(PluginPeer.JsArray(channel.GetHandle())));
			var media = new PluginLocalMedia();
			media.Initialize(false, false, false);
			var handle = media.GetHandle();
			media.Destroy();
			// A destroyed media object's handle is no longer accepted.
			Assert.Throws<ArgumentException>(() => new PluginAudioStream().Initialize(handle, 0));
			var view = new PluginVideoView();
			handle = view.GetHandle();
			view.Dispose();
			var remote = new PluginRemoteMedia();
			remote.Initialize(false, false);
			// A disposed view's handle is likewise refused by AttachView.
			Assert.Throws<ArgumentException>(() => remote.AttachView(handle));
			remote.Destroy();

			var iid = Guid.Empty;
			// The data channel and the video view must both follow the same IObjectSafety rules.
			foreach (var safety in new IObjectSafety[] { channel, new PluginVideoView() }) {
				safety.GetInterfaceSafetyOptions(ref iid, out var supported, out var enabled);
				// At first the supported flags are the default set and none is enabled.
				Assert.Equal((int)ObjectSafetyOptions.DefaultSafetyFlags, supported);
				Assert.Equal(0, enabled);
				// Mask 3 with 1 enabled returns 0 and enables only the untrusted-caller flag.
				Assert.Equal(0, safety.SetInterfaceSafetyOptions(ref iid, 3, 1));
				// Mask 8 is refused with a non-zero result, and the earlier setting stays in
				// place.
				Assert.NotEqual(0, safety.SetInterfaceSafetyOptions(ref iid, 8, 8));
				safety.GetInterfaceSafetyOptions(ref iid, out supported, out enabled);
				Assert.Equal((int)ObjectSafetyOptions.InterfaceSafeForUntrustedCaller, enabled);
			}
		}

		private static Connection Offerer(AudioStream audio, DataStream data) {
			// Builds a bare Connection over the given streams; it is used for offerers and
			// answerers alike.
			return new Connection(new object(), new Stream[] { audio, data });
		}

		/// <summary>
		/// Returns the offer text set inside Then, so it relies on CreateOffer having resolved by
		/// the time Then returns; otherwise the result is null.
		/// </summary>
		private static string Offer(Connection connection) {
			string sdp = null;
			connection.CreateOffer().Then(o => sdp = o.SdpMessage.ToString(), e => { throw e; });
			return sdp;
		}

		[Fact]
		public void NegotiationFollowsCodecsDirectionMuteAndTheManagersRules() {
			var remote = new RemoteMedia(false, true, new ActiveX.AecContext());
			// With no local track the stream can only receive; PCMU is disabled and PCMA
			// preferred.
			var audio = new AudioStream(null, remote.AudioTrack) { PcmuDisabled = true, PreferredCodecs = new[] { "PCMA" }, InputMuted = true };
			var connection = Offerer(audio, new DataStream(new DataChannel[0]));
			var offer = Offer(connection);
			// PCMA's payload 8 leads the format list, PCMU is absent, the direction is recvonly
			// and the muted input is declared.
			Assert.Contains("m=audio 9 RTP/AVPF 8 111 101\r\n", offer);
			Assert.DoesNotContain("PCMU", offer);
			Assert.Contains("a=recvonly", offer);
			Assert.Contains("a=muted:true", offer);
			// ChangeDirection returns null on success, and the next offer carries the new
			// direction.
			Assert.Null(audio.ChangeDirection(StreamDirection.Inactive));
			var inactive = Offer(connection);
			Assert.Contains("a=inactive", inactive);

			var answerer = Offerer(new AudioStream(null, new RemoteMedia(false, true, new ActiveX.AecContext()).AudioTrack), new DataStream(new DataChannel[0]));
			Exception error = null;
			// Changes the data section's sendrecv, the one just before max-message-size, to
			// sendonly.
			var broken = Sdp.Message.Parse(offer.Replace("a=sendrecv\r\na=max-message-size", "a=sendonly\r\na=max-message-size"));
			answerer.SetRemoteDescription(new SessionDescription(SessionDescriptionType.Offer, broken)).Then(d => { }, e => error = e);
			// The error reaches the rejection handler and also sets the connection's Error code.
			Assert.Contains("Data streams only support SendReceive", error.Message);
			Assert.Equal(ErrorCode.StreamDirectionMismatch, answerer.Error.Code);
			answerer.SetRemoteDescription(new SessionDescription(SessionDescriptionType.Offer, Sdp.Message.Parse(inactive))).Then(d => { }, e => error = e);
			// The inactive, muted offer shows up on the answerer's audio stream as remote muted
			// and remote inactive.
			Assert.True(((AudioStream)answerer.Streams[0]).RemoteMuted);
			Assert.Equal(StreamDirection.Inactive, answerer.Streams[0].RemoteDirection);

			// The answer states what both sides allow, in the answerer's preferred order.
			var both = new RemoteMedia(false, true, new ActiveX.AecContext());
			var local = new AudioTrack(new Opus.Encoder(new AudioConfig(48000, 2)));
			// This side has a stereo Opus track to send and prefers opus.
			var full = Offerer(new AudioStream(local, both.AudioTrack) { PreferredCodecs = new[] { "opus" } }, new DataStream(new DataChannel[0]));
			full.SetRemoteDescription(new SessionDescription(SessionDescriptionType.Offer, Sdp.Message.Parse(offer)));
			string answer = null;
			full.CreateAnswer().Then(d => answer = d.SdpMessage.ToString(), e => { throw e; });
			// Opus comes first in the answer, then PCMA, following the answerer's preference; the
			// offer was recvonly, so the answer is sendonly.
			Assert.Contains("m=audio 9 RTP/AVPF 111 8 101\r\n", answer);
			Assert.Contains("a=sendonly", answer);
			// The codec chosen for sending is the first in that order.
			Assert.Equal("opus", ((AudioStream)full.Streams[0]).SendFormat.Name);
			foreach (var c in new[] { connection, answerer, full }) {
				c.Close();
			}
			// Data streams refuse any direction but SendReceive and return an error with the
			// mismatch code.
			Assert.Equal(ErrorCode.StreamDirectionMismatch, new DataStream(new DataChannel[0]).ChangeDirection(StreamDirection.SendOnly).Code);
		}
	}
}
