/*
 * Tests exercise the media pipeline: tracks that chain sources, pipes and sinks, branches that fan
 * out, state that propagates through elements, source input and sink output selection, G.711
 * decoding with silence filled in for lost audio, and RGB to I420 conversion. The small element
 * classes either pass frames straight through (Pipe) or record them (Sink, View), so each test
 * checks what reached the end of a track. The audio elements used here share one 8 kHz mono PCM
 * format, so any of them can follow any other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace VALMEBEX.LiveSwitch.Tests {
	public class PipelineTests {
		private static readonly AudioFormat Pcm8k = new Pcm.Format(new AudioConfig(8000, 1));

		/// <summary>
		/// Returns a promise that is already resolved, so Result is available at once.
		/// </summary>
		private static Future<T> Resolved<T>(T value) {
			var promise = new Promise<T>();
			promise.Resolve(value);
			return promise;
		}

		private class Source : AudioSource {
			public static readonly SourceInput Mic = new SourceInput("mic", "Microphone");
			public Source() : base(Pcm8k) { }
			public override string Label { get { return "source"; } }
			public override Future<SourceInput[]> GetInputs() { return Resolved(new[] { Mic }); }
			/// <summary>
			/// Exposes RaiseFrame, so a test can push a frame into the track from the source.
			/// </summary>
			public void Send(AudioFrame frame) { RaiseFrame(frame); }
		}

		private class Pipe : AudioPipe {
			private readonly string _Label;
			public Pipe(string label) : base(Pcm8k, Pcm8k) { _Label = label; }
			public override string Label { get { return _Label; } }
			protected override void DoProcessFrame(AudioFrame frame, AudioBuffer inputBuffer) { RaiseFrame(frame); }
		}

		/// <summary>
		/// A pipe marked as IStream, which tracks refuse to hold.
		/// </summary>
		private class Stream : Pipe, IStream {
			public Stream() : base("stream") { }
		}

		private class Sink : AudioSink {
			public static readonly SinkOutput Speaker = new SinkOutput("spk", "Speaker");
			public readonly List<AudioBuffer> Buffers = new List<AudioBuffer>();
			/// <summary>
			/// Buffers keeps the buffer objects so their flags can be checked, while Data copies
			/// the bytes as they arrive.
			/// </summary>
			public readonly List<byte[]> Data = new List<byte[]>();
			private readonly string _Label;
			public Sink(string label) : base(Pcm8k) { _Label = label; }
			public override string Label { get { return _Label; } }
			public override Future<SinkOutput[]> GetOutputs() { return Resolved(new[] { Speaker }); }
			protected override void DoProcessFrame(AudioFrame frame, AudioBuffer inputBuffer) {
				Buffers.Add(inputBuffer);
				Data.Add(inputBuffer.DataBuffer.ToArray());
			}
		}

		private class View : VideoSink {
			public VideoBuffer Buffer;
			public View(VideoFormat format) : base(format) { }
			public override string Label { get { return "view"; } }
			public override Future<SinkOutput[]> GetOutputs() { return Resolved(new SinkOutput[0]); }
			protected override void DoProcessFrame(VideoFrame frame, VideoBuffer inputBuffer) { Buffer = inputBuffer; }
		}

		private static AudioFrame Frame(AudioFormat format, long timestamp, params byte[] bytes) {
			// Duration in ms assumes one byte per sample: 160 bytes at 8000 Hz gives 20 ms.
			return new AudioFrame(bytes.Length * 1000.0 / format.ClockRate, new AudioBuffer(DataBuffer.Wrap(bytes), format)) { Timestamp = timestamp };
		}

		private static string Message(Action action) {
			return Assert.ThrowsAny<Exception>(action).Message;
		}

		[Fact]
		public void TrackCarriesFramesAndBranchFansOutAndNextJoinsOpenEnds() {
			var source = new Source();
			Sink ended = new Sink("ended"), joined = new Sink("joined");
			var open = new Pipe("open");
			// The branch ends in the ended sink and in the open pipe, which has no sink yet.
			var track = new AudioTrack(source).Next(new Pipe("pipe")).Next(new[] { new AudioTrack(ended), new AudioTrack(open) });
			// Next joins the branch's open end, so joined follows the open pipe and not the ended
			// sink.
			track.Next(joined);

			source.Send(Frame(Pcm8k, 0, 1, 2));

			Assert.Equal(new byte[] { 1, 2 }, ended.Data.Single());
			Assert.Equal(new byte[] { 1, 2 }, joined.Data.Single());
			Assert.Equal(new IAudioInput[] { joined }, open.Outputs);
			Assert.Equal("Cannot branch a branched track. Try merging first.", Message(() => new AudioTrack(source).Next(new[] { new AudioTrack(new Pipe("x")) }).Next(new AudioTrack[0])));
			// With both ends now finished by sinks, the track is terminated and rejects further
			// elements.
			Assert.Equal("Cannot add to a terminated track.", Message(() => track.Next(new Pipe("late"))));
			Assert.Equal("Cannot branch a terminated track.", Message(() => track.Next(new AudioTrack[0])));
			Assert.Equal("A stream cannot belong to a media track.", Message(() => new AudioTrack(source).Next(new Stream())));
			Assert.Equal("A stream cannot belong to a media track.", Message(() => new AudioTrack(new Stream())));
		}

		[Fact]
		public void FindSinksDestroyMutedAndBranchRulesWalkThroughBranches() {
			var source = new Source();
			var pipe = new Pipe("pipe");
			var inner = new Pipe("inner");
			Sink first = new Sink("first"), second = new Sink("second") { Persistent = true };
			var branch = new AudioBranch(new[] { new AudioTrack(first), new AudioTrack(inner).Next(second) });
			var track = new AudioTrack(source).Next(pipe).Next(branch);

			// Elements are listed depth first through the branch, with the branch itself in the
			// list between pipe and its tracks.
			Assert.Equal(new[] { "source", "pipe", "Audio Branch", "first", "inner", "second" }, track.FindElements(e => true).Select(e => e.Label));
			Assert.Same(inner, track.FindElement(e => e.Label.StartsWith("i")));
			// Passing false keeps the search out of branches, so inner is not found.
			Assert.Null(track.FindElement(e => e.Label.StartsWith("i"), false));
			Assert.Equal(new AudioPipe[] { pipe, inner }, track.FindElements<AudioPipe>());
			Assert.Same(first, track.FindElement<AudioSink>());
			Assert.Equal(new AudioSink[] { first, second }, track.Sinks);
			// With two sinks there is no single Sink, and with every end finished there are no
			// open Outputs.
			Assert.Null(track.Sink);
			Assert.Empty(track.Outputs);
			Assert.Equal(new IAudioInput[] { first, inner }, new AudioTrack(branch).Inputs);
			// The JSON omits the branch and nests both branch tracks directly under pipe.
			Assert.Equal("{\"label\":\"source\",\"outputs\":[{\"label\":\"pipe\",\"outputs\":[{\"label\":\"first\"}, {\"label\":\"inner\",\"outputs\":[{\"label\":\"second\"}]}]}]}", track.PipelineJson);

			Assert.Same(first, track.ActiveSink);
			first.Disabled = true;
			// The active sink is the first one that is not disabled, so disabling first moves it
			// to second.
			Assert.Same(second, track.ActiveSink);
			Assert.False(branch.Disabled);
			branch.Deactivated = true;
			Assert.True(branch.Deactivated);
			// Deactivating the branch does not pass down to its elements.
			Assert.False(first.Deactivated);
			second.Paused = true;
			Assert.True(branch.Paused);
			inner.Disabled = true;
			Assert.True(branch.Disabled);
			Assert.False(branch.Deactivated);
			// With first disabled and the inner path disabled, no sink is active.
			Assert.Null(track.ActiveSink);

			track.Muted = true;
			Assert.True(new IAudioElement[] { source, pipe, inner }.All(e => e.Muted) && first.Muted && second.Muted);
			second.Muted = false;
			// Unmuting one element afterwards leaves the track reading as muted.
			Assert.True(track.Muted);

			var destroyed = 0;
			track.OnDestroyed += () => destroyed++;
			Assert.True(track.Destroy());
			Assert.Equal(1, destroyed);
			// Destroy returns true only once and raises OnDestroyed once; a second call returns
			// false.
			Assert.False(track.Destroy());
			Assert.False(new IAudioElement[] { source, pipe, first, inner }.Any(e => e.Destroy()));
			// The persistent sink outlived the track's destroy, so it alone can still be
			// destroyed.
			Assert.True(second.Destroy());
		}

		[Fact]
		public void SourceInputsAndSinkOutputsGoThroughTheTrackEnds() {
			var source = new Source();
			Sink off = new Sink("off") { Disabled = true }, speaker = new Sink("speaker");
			var track = new AudioTrack(source).Next(new[] { new AudioTrack(off), new AudioTrack(speaker) });

			Assert.Equal(new[] { Source.Mic }, track.GetSourceInputs().Result);
			Assert.True(track.ChangeSourceInput(Source.Mic).IsResolved);
			Assert.Same(Source.Mic, source.Input);
			Assert.Equal(new[] { Sink.Speaker }, track.GetSinkOutputs().Result);
			track.SinkOutput = Sink.Speaker;
			// The sink output is set only on the active sink; the disabled sink gets none.
			Assert.Same(Sink.Speaker, speaker.Output);
			Assert.Null(off.Output);

			var bare = new AudioTrack(new Pipe("pipe")).Next(new Sink("sink") { Disabled = true });
			Assert.Empty(bare.GetSourceInputs().Result);
			Assert.Empty(bare.GetSinkOutputs().Result);
			// A track without a source, or without an active sink, returns empty lists and rejects
			// changes with these messages.
			Assert.Equal("Track has no source.", bare.ChangeSourceInput(Source.Mic).Exception.Message);
			Assert.Equal("Track has no active sink.", bare.ChangeSinkOutput(Sink.Speaker).Exception.Message);
		}

		private static short[] Decode(AudioDecoder decoder, string name, byte[] bytes) {
			var sink = new Sink("sink");
			new AudioTrack(decoder).Next(sink);
			decoder.ProcessFrame(Frame(new AudioFormat(name, 8000, 1), 0, bytes));
			var data = sink.Data.Single();
			// Reads the sink's bytes back as little-endian 16-bit samples.
			return Enumerable.Range(0, data.Length / 2).Select(i => (short)(data[2 * i] | data[2 * i + 1] << 8)).ToArray();
		}

		// ITU-T G.711 reference values.
		[Fact]
		public void G711BytesDecodeToStandardLinearValues() {
			var config = new AudioConfig(8000, 1);
			Assert.Equal(new short[] { 8, -8, 32256, -32256, 5504 }, Decode(new Pcma.Decoder(config), "PCMA", new byte[] { 0xD5, 0x55, 0xAA, 0x2A, 0x80 }));
			Assert.Equal(new short[] { 0, 0, 32124, -32124, 8 }, Decode(new Pcmu.Decoder(config), "PCMU", new byte[] { 0xFF, 0x7F, 0x80, 0x00, 0xFE }));
		}

		[Fact]
		public void DecoderFillsLostAudioWithSilenceBeforeTheNextFrame() {
			var pcmu = new AudioFormat("PCMU", 8000, 1);
			var decoder = new Pcmu.Decoder(new AudioConfig(8000, 1));
			var sink = new Sink("sink");
			new AudioTrack(decoder).Next(sink);
			var packet = Enumerable.Repeat((byte)0x80, 160).ToArray();

			decoder.ProcessFrame(Frame(pcmu, 4294967200, packet));
			// The second timestamp, 384, is 480 ticks after 4294967200 once it wraps at 2^32. With
			// 160-sample packets that leaves 320 missing samples, which arrive as 640 bytes of
			// silence marked as generated.
			decoder.ProcessFrame(Frame(pcmu, 4294967200L + 480 - 4294967296L, packet));

			Assert.Equal(new[] { 320, 640, 320 }, sink.Data.Select(d => d.Length));
			Assert.Equal(new[] { false, true, false }, sink.Buffers.Select(b => b.GeneratedByPlc));
			Assert.True(sink.Data[1].All(b => b == 0));
			Assert.Equal(0, decoder.MissingDuration);

			decoder.DisablePlc = true;
			// With silence filling off, the gap from 640 to 960 ticks is 320 samples, or 40 ms. It
			// is recorded as missing, and only the packet itself reaches the sink.
			decoder.ProcessFrame(Frame(pcmu, 4294967200L + 960 - 4294967296L, packet));
			Assert.Equal(40, decoder.MissingDuration);
			Assert.Equal(4, sink.Data.Count);

			// A frame of another codec is not this decoder's, and leaves no gap behind.
			decoder.ProcessFrame(Frame(new AudioFormat("opus", 48000, 2), 999999, packet));
			Assert.Equal(40, decoder.MissingDuration);
			Assert.Equal(4, sink.Data.Count);
		}

		// I420 keeps one colour for each 2x2 pixels, so on a gradient of 12 a step the colours
		// come back a few levels off.
		[Fact]
		public void RgbImageThroughI420AndBackStaysClose() {
			int width = 17, height = 9;
			var rgb = new byte[width * height * 3];
			for (var i = 0; i < width * height; i++) {
				// Red rises 12 per column and green 12 per row, up to 192 and 96; blue is fixed at
				// 200.
				rgb[i * 3] = (byte)(i % width * 12);
				rgb[i * 3 + 1] = (byte)(i / width * 12);
				rgb[i * 3 + 2] = 200;
			}
			var toI420 = new Yuv.ImageConverter(VideoFormat.I420);
			var i420 = new View(VideoFormat.I420);
			var bgra = new View(VideoFormat.Bgra);
			new VideoTrack(toI420).Next(new[] { new VideoTrack(i420), new VideoTrack(new Yuv.ImageConverter(VideoFormat.Bgra)).Next(bgra) });

			toI420.ProcessFrame(new VideoFrame(new VideoBuffer(width, height, DataBuffer.Wrap(rgb), VideoFormat.Rgb)));

			// The chroma planes are half width rounded up: (17 + 1) / 2 = 9.
			Assert.Equal(new[] { 17, 9, 9 }, i420.Buffer.Strides);
			// The chroma planes have (9 + 1) / 2 = 5 rows each, so each holds 9 * 5 = 45 bytes.
			Assert.Equal(new[] { 17 * 9, 9 * 5, 9 * 5 }, i420.Buffer.DataBuffers.Select(d => d.Length));
			var back = bgra.Buffer.DataBuffer.ToArray();
			for (var i = 0; i < width * height; i++) {
				// BGRA order puts red at byte 2 and blue at byte 0, so each channel is compared
				// with its RGB counterpart.
				Assert.InRange(back[i * 4 + 2] - rgb[i * 3], -10, 10);
				Assert.InRange(back[i * 4 + 1] - rgb[i * 3 + 1], -10, 10);
				Assert.InRange(back[i * 4] - rgb[i * 3 + 2], -10, 10);
				Assert.Equal(255, back[i * 4 + 3]);
			}
		}
	}
}
