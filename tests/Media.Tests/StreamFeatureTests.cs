/*
 * Tests that run against one pair of connected peers, A and B, checking DTMF tones, key-frame and
 * bitrate requests, stats snapshots and info JSON. They wait with PluginPeer.Until and record
 * events through Callback, whose Calls list keeps arguments in arrival order. The peers are shared
 * by every test in the class, so what one test changes on them stays for the others.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using Callback = VALMEBEX.LiveSwitch.Tests.LocalRemoteMediaTests.Callback;

namespace VALMEBEX.LiveSwitch.Tests {
	/// <summary>
	/// The class fixture gives every test here the same ConnectedPeers instance.
	/// </summary>
	public class StreamFeatureTests : IClassFixture<ConnectedPeers> {
		private readonly PluginPeer A, B;

		public StreamFeatureTests(ConnectedPeers peers) {
			A = peers.A;
			B = peers.B;
		}

		/// <summary>
		/// Records for each frame whether it is a VP8 key frame, which is when the lowest bit of
		/// the first payload byte is 0. The test reads the list while frames are added, so both
		/// sides lock it.
		/// </summary>
		private class KeyFrames : VideoSink {
			public readonly List<bool> Frames = new List<bool>();
			public KeyFrames() : base(VideoFormat.Vp8) { }
			public override string Label { get { return "key frames"; } }
			public override Future<SinkOutput[]> GetOutputs() { return new Promise<SinkOutput[]>(); }
			protected override void DoProcessFrame(VideoFrame frame, VideoBuffer inputBuffer) {
				lock (Frames) Frames.Add((inputBuffer.DataBuffer.Read8(0) & 1) == 0);
			}
		}

		private static JObject Stats(PluginPeer peer) {
			return JObject.Parse(PluginPeer.Run(p => peer.Connection.GetStats(p)));
		}

		[Fact]
		public void DtmfTonesArriveWithTheirValuesAndDurations() {
			Callback sent = new Callback(), received = new Callback(), changes = new Callback();
			A.Audio.SetOnSendDtmfTone(sent);
			B.Audio.SetOnReceiveDtmfTone(received);
			B.Audio.SetOnReceiveDtmfToneChange(changes);
			Assert.True(A.Audio.InsertDtmfTones("[{\"value\":\"1\",\"duration\":100},{\"value\":\"#\",\"duration\":50}]"));
			PluginPeer.Until(() => received.Calls.Count == 2 && sent.Calls.Count == 2);
			Assert.Equal(new object[] { "{\"value\":\"1\",\"duration\":100}", "{\"value\":\"#\",\"duration\":50}" }, received.Calls);
			Assert.Equal(received.Calls, sent.Calls);
			// Each tone starts with its value and ends with an empty value, all with duration 0,
			// so two tones give four changes.
			Assert.Equal(new object[] { "{\"value\":\"1\",\"duration\":0}", "{\"value\":\"\",\"duration\":0}", "{\"value\":\"#\",\"duration\":0}", "{\"value\":\"\",\"duration\":0}" }, changes.Calls);
		}

		[Fact]
		public void KeyFrameAndBitrateRequestsReachTheSenderOrAreDiscarded() {
			var encoder = (VideoEncoder)A.Local.Media.VideoTrack.Outputs[0];
			var frames = new KeyFrames();
			encoder.AddOutput(frames);
			// Waits for steady delta frames, then looks only at frames after the request for a key
			// frame.
			PluginPeer.Until(() => { lock (frames.Frames) return frames.Frames.Count(k => !k) > 3; });
			int before;
			lock (frames.Frames) before = frames.Frames.Count;
			B.Video.RaiseKeyFrameRequest(new long[] { 1 });
			PluginPeer.Until(() => { lock (frames.Frames) return frames.Frames.Skip(before).Any(k => k); });

			Assert.True(B.Video.RaiseBitrateRequest("{\"bitrate\":300}"));
			// B's request reaches A's encoder and sets its target to 300.
			PluginPeer.Until(() => encoder.TargetBitrate == 300);

			// A's audio stream discards bitrate requests and its video stream discards bitrate
			// notifications, passing the JSON text to the callbacks.
			Callback audioDiscards = new Callback(), notificationDiscards = new Callback(), keyFrameDiscards = new Callback();
			A.Audio.SetOnDiscardBitrateRequest(audioDiscards);
			A.Video.SetOnDiscardBitrateNotification(notificationDiscards);
			Assert.True(B.Audio.RaiseBitrateRequest("{\"bitrate\":20}"));
			Assert.True(B.Video.RaiseBitrateNotification("{\"bitrate\":500}"));
			PluginPeer.Until(() => audioDiscards.Calls.Count == 1 && notificationDiscards.Calls.Count == 1);
			Assert.Equal("{\"bitrate\":20}", audioDiscards.Calls.Single());
			// A stream built with null arguments discards key-frame requests and passes the SSRC
			// list to the event.
			var unconnected = new VideoStream(null, null);
			unconnected.OnDiscardKeyFrameRequest += ssrcs => keyFrameDiscards.Invoke(ssrcs);
			unconnected.RaiseKeyFrameRequest(new long[] { 7 });
			Assert.Equal(new long[] { 7 }, keyFrameDiscards.Calls.Single());
		}

		[Fact]
		public void StatsCountWhatPassedAndTwoSnapshotsGiveReports() {
			var first = A.Connection.Connection;
			ConnectionStats before = null, after = null;
			first.GetStats().Then(s => before = s, e => { });
			// Keeps taking snapshots until both frames sent and transport bytes sent have grown
			// past the first snapshot.
			PluginPeer.Until(() => { first.GetStats().Then(s => after = s, e => { }); return after.VideoStreams[0].Sender.Track.FramesSent > before.VideoStreams[0].Sender.Track.FramesSent && after.Transports[0].BytesSent > before.Transports[0].BytesSent; });
			var a = Stats(A);
			var b = Stats(B);
			Assert.True((long)a["videoStreams"][0]["senders"][0]["packetsSent"] > 0);
			Assert.True((long)b["audioStreams"][0]["receivers"][0]["bytesReceived"] > 0);
			Assert.True((long)b["transports"][0]["bytesReceived"] > 0);
			Assert.Equal("sendrecv", (string)a["videoStreams"][0]["direction"]);

			var info = new ConnectionInfo("u", "d", "c", first.Id, null, "peer", null, false, false, "sendrecv", "sendrecv", "sendrecv", null, null);
			info.Transports = new[] { new TransportInfo { Id = first.Id + "-transport" } };
			// Fills reports from the two snapshots. The sender report copies FramesSent from the
			// later snapshot and leaves FramesReceived null.
			info.PopulateInfo(after, before, EventType.ConnectionStats);
			var report = info.VideoStream.Sender.Track.Report;
			Assert.Equal(after.VideoStreams[0].Sender.Track.FramesSent, report.FramesSent);
			Assert.Null(report.FramesReceived);
			Assert.Equal(after.Transports[0].BytesSent, info.Transports[0].Report.BytesSent);
		}

		[Fact]
		public void InfosTellWhatTheSdpAndTheWireSay() {
			var info = JObject.Parse(A.Audio.GetInfo());
			Assert.Equal("sendrecv", MediaStreamInfo.FromJson(A.Audio.GetInfo()).Direction);
			Assert.Equal("opus", (string)info["sendFormats"][0]["name"]);
			Assert.Contains(info["receiveFormats"], f => (string)f["name"] == "PCMU");
			Assert.Equal((string)info["transportId"], (string)JObject.Parse(A.Audio.GetTransportInfo())["id"]);
			Assert.Equal((string)info["controlTransportId"], (string)JObject.Parse(A.Audio.GetControlTransportInfo())["id"]);
			// The CNAME A sends for video is the one B reads as remote.
			Assert.Equal(A.Video.GetLocalCanonicalName(), B.Video.GetRemoteCanonicalName());
			Assert.Equal(A.Connection.Connection.CanonicalName, A.Audio.GetLocalCanonicalName());
			Assert.Equal((string)info["transportId"], (string)JObject.Parse(A.Data.GetInfo())["transportId"]);
			Assert.Equal("chat", (string)JObject.Parse(A.Channel.GetInfo())["label"]);

			Callback disabled = new Callback(), enabled = new Callback();
			A.Video.SetOnLocalEncodingDisabled(disabled);
			A.Video.SetOnLocalEncodingEnabled(enabled);
			var encoder = A.Local.Media.VideoTrack.Outputs[0];
			// Deactivating the encoder raises the disabled event with "deactivated" true, and
			// reactivating raises enabled. This also restores the encoder for the other tests.
			encoder.Deactivated = true;
			PluginPeer.Until(() => disabled.Calls.Count == 1);
			Assert.True((bool)JObject.Parse((string)disabled.Calls.Single())["deactivated"]);
			encoder.Deactivated = false;
			PluginPeer.Until(() => enabled.Calls.Count == 1);
		}
	}
}
