/*
 * Runs the VP8 and Opus codecs end to end by wiring encoders, decoders and capturing sinks into
 * pipelines, pushing synthetic frames in and inspecting what each sink receives. Capture sinks
 * record every buffer and its bytes, and for audio also frame durations and PCM samples. With
 * these the tests assert on key-frame flags, reconstruction error, signal level, gap concealment
 * and SDP rewriting. Other tests check that codec config objects reach their native form, that
 * DeepCopy gives independent copies and how SetCodecConfig takes or refuses settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace VALMEBEX.LiveSwitch.Tests {
	public class Vp8Tests {
		/// <summary>
		/// Terminal sink that records each buffer it receives along with its bytes as an array;
		/// GetOutputs hands back an unresolved promise.
		/// </summary>
		private class Capture : VideoSink {
			public readonly List<byte[]> Data = new List<byte[]>();
			public readonly List<VideoBuffer> Buffers = new List<VideoBuffer>();
			public Capture(VideoFormat format) : base(format) { }
			public override string Label { get { return "capture"; } }
			public override Future<SinkOutput[]> GetOutputs() { return new Promise<SinkOutput[]>(); }
			protected override void DoProcessFrame(VideoFrame frame, VideoBuffer inputBuffer) {
				Buffers.Add(inputBuffer);
				Data.Add(inputBuffer.DataBuffer.ToArray());
			}
		}

		// A diagonal gradient that moves with n.
		private static VideoFrame Picture(int width, int height, int n) {
			// I420 is a full luma plane plus two quarter-size chroma planes, hence
			// width*height*3/2 bytes; 160x120 gives 28800.
			var data = new byte[width * height * 3 / 2];
			for (var y = 0; y < height; y++) {
				for (var x = 0; x < width; x++) {
					// Luma runs from 16 to 215, stepping along x+y and shifted by n, so successive
					// frames differ.
					data[y * width + x] = (byte)(16 + (x + y + n) % 200);
				}
			}
			for (var i = width * height; i < data.Length; i++) {
				// Both chroma planes are set to 128, so only luma carries the picture.
				data[i] = 128;
			}
			return new VideoFrame(new VideoBuffer(width, height, DataBuffer.Wrap(data), VideoFormat.I420));
		}

		[Fact]
		public void EncodesAndDecodesWithKeyFramesWhereAsked() {
			var encoder = new Vp8.Encoder();
			var decoder = new Vp8.Decoder();
			var encoded = new Capture(VideoFormat.Vp8);
			var decoded = new Capture(VideoFormat.I420);
			// The encoder feeds both the encoded capture and the decoder, whose output goes to a
			// second capture.
			encoder.AddOutput(encoded);
			encoder.AddOutput(decoder);
			decoder.AddOutput(decoded);
			for (var n = 0; n < 4; n++) {
				if (n == 3) {
					// Only the fourth frame asks for a key frame; the first is a key frame without
					// asking.
					encoder.ForceKeyFrame = true;
				}
				encoder.ProcessFrame(Picture(160, 120, n));
			}
			// In VP8 the low bit of the first byte is 0 for a key frame, so the expected pattern
			// picks out frames 0 and 3.
			Assert.Equal(new[] { true, false, false, true }, encoded.Data.Select(d => (d[0] & 1) == 0));
			Assert.Equal(4, decoded.Data.Count);
			Assert.Equal(160, decoded.Buffers[3].Width);
			var expected = Picture(160, 120, 3).Buffers[0].DataBuffer.ToArray();
			// Mean absolute difference over the luma plane only, the first 160*120 bytes of the
			// last decoded frame, against the same picture rebuilt.
			var error = Enumerable.Range(0, 160 * 120).Average(i => Math.Abs(expected[i] - decoded.Data[3][i]));
			Assert.True(error < 4, "mean error " + error);
		}

		[Fact]
		public void QualityMapsOntoMaxQuantizer() {
			var encoder = new Vp8.Encoder();
			// The test fixes two points: 0.7 maps to 40, and 5 is clamped to 1.0, which maps to
			// 31.
			encoder.Quality = 0.7;
			Assert.Equal(40, encoder.CodecConfig.MaxQuantizer);
			encoder.Quality = 5;
			Assert.Equal(31, encoder.CodecConfig.MaxQuantizer);
			Assert.Equal(1.0, encoder.Quality);
		}

		[Fact]
		public void EncoderConfigReachesNativeConfigAndCopiesAreIndependent() {
			var config = new Vpx.EncoderConfig { Threads = 2, TemporalTargetBitrate = new[] { 1, 2, 3, 4, 5 } };
			Assert.Equal(2, config.GetNativeConfig().Threads);
			// DeepCopy also copies the TemporalTargetBitrate array, so changing the copy's element
			// leaves the original's at 1.
			var copy = config.DeepCopy();
			copy.Threads = 3;
			copy.TemporalTargetBitrate[0] = 9;
			Assert.Equal(2, config.Threads);
			Assert.Equal(1, config.TemporalTargetBitrate[0]);

			var encoder = new Vp8.Encoder();
			Assert.Equal(0, encoder.SetCodecConfig(config));
			// A frame is encoded first so that the second SetCodecConfig applies to a running
			// encoder.
			encoder.ProcessFrame(Picture(64, 48, 0));
			// MinQuantizer above MaxQuantizer is refused with a non-zero result, and the encoder
			// keeps its earlier settings even though this is the same object it accepted before.
			config.MinQuantizer = 60;
			config.MaxQuantizer = 10;
			Assert.NotEqual(0, encoder.SetCodecConfig(config));
			Assert.Equal(2, encoder.CodecConfig.Threads);
			Assert.NotEqual(60, encoder.CodecConfig.MinQuantizer);
		}
	}

	public class OpusTests {
		private static readonly AudioConfig Mono = new AudioConfig(48000, 1);

		/// <summary>
		/// Audio sink recording buffers, bytes and frame durations; samples are parsed only when
		/// the input format is named PCM.
		/// </summary>
		private class Capture : AudioSink {
			public readonly List<AudioBuffer> Buffers = new List<AudioBuffer>();
			public readonly List<double> Durations = new List<double>();
			public readonly List<short> Samples = new List<short>();
			public readonly List<byte[]> Data = new List<byte[]>();
			public Capture(AudioFormat format) : base(format) { }
			public override string Label { get { return "capture"; } }
			public override Future<SinkOutput[]> GetOutputs() { return new Promise<SinkOutput[]>(); }
			protected override void DoProcessFrame(AudioFrame frame, AudioBuffer inputBuffer) {
				Buffers.Add(inputBuffer);
				Durations.Add(frame.Duration);
				Data.Add(inputBuffer.DataBuffer.ToArray());
				// Reads 16-bit samples two bytes at a time in the buffer's own byte order; the
				// format check sits in the loop condition, so encoded input adds no samples.
				for (var i = 0; InputFormat.Name == "PCM" && i < inputBuffer.DataBuffer.Length; i += 2) {
					Samples.Add((short)inputBuffer.DataBuffer.Read16(i));
				}
			}
		}

		/// <summary>
		/// Exposes the protected SDP hook so tests can pass a media description directly, marked as
		/// local or remote.
		/// </summary>
		private class SdpDecoder : Opus.Decoder {
			public SdpDecoder(AudioConfig config) : base(config) { }
			public Error Process(Sdp.MediaDescription description, bool local) {
				return DoProcessSdpMediaDescription(description, false, local);
			}
		}

		// 20 ms of a 440 Hz tone, little-endian 16-bit, starting at sample n.
		private static AudioFrame Tone(int n) {
			// 960 samples at 48 kHz is 20 ms, at two bytes each.
			var data = DataBuffer.Wrap(new byte[960 * 2]);
			data.LittleEndian = true;
			for (var i = 0; i < 960; i++) {
				// Phase comes from n+i, so frames built from n = 0, 960, 1920 and so on join into
				// one continuous tone of amplitude 8000.
				data.Write16((short)(8000 * Math.Sin(2 * Math.PI * 440 * (n + i) / 48000.0)), i * 2);
			}
			// Timestamp is the first sample's index, so consecutive 20 ms frames are 960 apart.
			return new AudioFrame(20, new AudioBuffer(data, new Pcm.Format(Mono))) { Timestamp = n };
		}

		/// <summary>
		/// Attaches the encoded capture to the encoder and a PCM capture to the decoder, but does
		/// not join encoder to decoder; callers do that or feed the decoder themselves.
		/// </summary>
		private static Capture Chain(Opus.Encoder encoder, AudioDecoder decoder, Capture encoded) {
			var decoded = new Capture(new Pcm.Format(Mono));
			encoder.AddOutput(encoded);
			decoder.AddOutput(decoded);
			return decoded;
		}

		private static double Rms(IEnumerable<short> samples) {
			return Math.Sqrt(samples.Average(s => (double)s * s));
		}

		[Fact]
		public void ToneRoundTripsInFramesOfTheSameDuration() {
			var encoder = new Opus.Encoder(Mono);
			var decoder = new Opus.Decoder(Mono);
			var encoded = new Capture(new Opus.Format(Mono));
			var decoded = Chain(encoder, decoder, encoded);
			// Only here does encoder output reach the decoder.
			encoder.AddOutput(decoder);
			for (var n = 0; n < 10; n++) {
				encoder.ProcessFrame(Tone(n * 960));
			}
			Assert.Equal(10, decoded.Buffers.Count);
			Assert.All(decoded.Durations, d => Assert.Equal(20, d));
			Assert.All(encoded.Data, d => Assert.True(d.Length < 400));
			// Skips the first five frames, letting the codec settle, and keeps the last 4800
			// samples, which is 100 ms.
			var tail = decoded.Samples.Skip(960 * 5).ToList();
			// A sine of amplitude 8000 has an RMS of 8000/√2, about 5657; 30% either way is
			// allowed.
			Assert.InRange(Rms(tail), 8000 / Math.Sqrt(2) * 0.7, 8000 / Math.Sqrt(2) * 1.3);
			var crossings = tail.Zip(tail.Skip(1), (a, b) => a < 0 != b < 0).Count(c => c);
			// A 440 Hz tone crosses zero twice per cycle, so 100 ms gives 88 crossings, with a
			// tolerance of six.
			Assert.InRange(crossings, 2 * 440 * 0.1 - 6, 2 * 440 * 0.1 + 6);
		}

		[Fact]
		public void GapIsFilledBeforeTheCurrentFrameUsingThePacketTimeOfTheRemoteDescription() {
			var encoder = new Opus.Encoder(Mono);
			var encoded = new Capture(new Opus.Format(Mono));
			encoder.AddOutput(encoded);
			// Five packets are encoded once and reused for each packet time.
			for (var n = 0; n < 5; n++) {
				encoder.ProcessFrame(Tone(n * 960));
			}
			foreach (var ptime in new[] { 20, 40 }) {
				var decoder = new SdpDecoder(Mono);
				var decoded = Chain(new Opus.Encoder(Mono), decoder, new Capture(new Opus.Format(Mono)));
				// The remote description's ptime is either 20 or 40 ms.
				var remote = Sdp.Message.Parse("v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nt=0 0\r\nm=audio 9 RTP/AVP 111\r\na=rtpmap:111 opus/48000\r\na=ptime:" + ptime + "\r\n");
				Assert.Null(decoder.Process(remote.MediaDescriptions[0], false));
				// Packet 2 is left out, so the decoder sees a 20 ms gap before packet 3.
				foreach (var n in new[] { 0, 1, 3 }) {
					var frame = new AudioFrame(20, new AudioBuffer(DataBuffer.Wrap(encoded.Data[n]), new Opus.Format(Mono))) { Timestamp = n * 960 };
					decoder.ProcessFrame(frame);
				}
				// Three real frames plus one filler for the gap.
				Assert.Equal(4, decoded.Buffers.Count);
				var filler = decoded.Buffers[2];
				Assert.True(filler.GeneratedByPlc || filler.RecoveredByFec);
				// The filler's duration is the remote ptime, not the size of the gap.
				Assert.Equal(ptime, decoded.Durations[2]);
				Assert.False(decoded.Buffers[3].GeneratedByPlc || decoded.Buffers[3].RecoveredByFec);
				// MissingDuration is the gap minus the filler: 20-20 = 0 for ptime 20, and 20-40 =
				// -20 for ptime 40, where the excess shows as a negative.
				Assert.Equal(20 - ptime, decoder.MissingDuration);
			}

			// A longer gap: the concealed frames play in the order the native decoder made them.
			var pcm = new Pcm.Format(Mono);
			Func<int, AudioBuffer> packet = n => new AudioBuffer(DataBuffer.Wrap(encoded.Data[n]), new Opus.Format(Mono));
			// A separate native decoder produces the expected concealment for comparison.
			var reference = new Opus.Native(false, 48000, 1, 20);
			reference.Decode(packet(0), pcm, false);
			// Asks for FEC data from packet 4; if it recovers a frame, only two of the three
			// missing frames are concealed, otherwise all three are.
			var recovered = reference.Decode(packet(4), pcm, true) != null;
			// Each Decode with a null packet produces one concealed frame, in order.
			var concealed = Enumerable.Range(0, recovered ? 2 : 3).Select(i => reference.Decode(null, pcm, false).DataBuffer.ToArray()).ToList();
			var gap = new Opus.Decoder(Mono);
			var played = Chain(new Opus.Encoder(Mono), gap, new Capture(new Opus.Format(Mono)));
			foreach (var n in new[] { 0, 4 }) {
				// Packets 0 and 4 at timestamps 0 and 3840 leave frames 1 to 3 missing.
				gap.ProcessFrame(new AudioFrame(20, packet(n)) { Timestamp = n * 960 });
			}
			// The PLC-flagged buffers, in play order, must equal the reference's concealed frames
			// byte for byte.
			Assert.Equal(concealed, played.Buffers.Select((b, i) => b.GeneratedByPlc ? played.Data[i] : null).Where(d => d != null));
		}

		[Fact]
		public void LocalDescriptionAsksForInbandFecAndStereo() {
			var stereo = new SdpDecoder(new AudioConfig(48000, 2));
			var local = Sdp.Message.Parse("v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nt=0 0\r\nm=audio 9 RTP/AVP 111 0\r\na=rtpmap:111 opus/48000/2\r\na=rtpmap:0 PCMU/8000\r\n").MediaDescriptions[0];
			// Processing a local description adds an fmtp line for the Opus payload only; a stereo
			// decoder also adds stereo=1.
			Assert.Null(stereo.Process(local, true));
			Assert.Contains("a=fmtp:111 useinbandfec=1;stereo=1", local.ToString());
			var mono = Sdp.Message.Parse("v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nt=0 0\r\nm=audio 9 RTP/AVP 111\r\na=rtpmap:111 opus/48000\r\n").MediaDescriptions[0];
			new SdpDecoder(Mono).Process(mono, true);
			// The trailing CRLF shows the mono decoder adds nothing after useinbandfec=1.
			Assert.Contains("a=fmtp:111 useinbandfec=1\r\n", mono.ToString());
		}

		[Fact]
		public void EncoderConfigReachesNativeConfigAndCopiesAreIndependent() {
			var config = new Opus.EncoderConfig { Complexity = 3, ForwardErrorCorrection = false, Signal = Opus.Signal.Music };
			var native = config.GetNativeConfig();
			Assert.Equal(3, native.Complexity);
			// False becomes 0 in the native config, and Signal.Music becomes 3002.
			Assert.Equal(0, native.ForwardErrorCorrection);
			Assert.Equal(3002, native.Signal);
			// The managed default Application matches the native default.
			Assert.Equal(new Opus.EncoderConfig().Application.Value, new Opus.NativeEncoderConfig().Application);
			var copy = config.DeepCopy();
			copy.Complexity = 9;
			Assert.Equal(3, config.Complexity);
			var encoder = new Opus.Encoder(Mono);
			// The encoder takes config's complexity of 3; the separate copy's later change to 1
			// does not reach it.
			encoder.SetCodecConfig(config);
			copy.Complexity = 1;
			Assert.Equal(3, encoder.CodecConfig.Complexity);
		}
	}
}
