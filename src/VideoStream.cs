using System.Diagnostics;
using System.Linq;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A video stream between a local track (its encoders' frames are sent) and a remote track
	/// (its decoders get what arrives). Either track may be null for a one-way stream.
	/// </summary>
	public class VideoStream : MediaStream {
		private readonly Element _Element;
		private readonly Stopwatch _Clock = Stopwatch.StartNew();

		public VideoStream(VideoTrack localTrack, VideoTrack remoteTrack) : base(StreamType.Video) {
			_Element = new Element(this);
			LocalTrack = localTrack;
			RemoteTrack = remoteTrack;
			if (localTrack != null) {
				foreach (var output in localTrack.Outputs) {
					output.AddOutput(_Element);
				}
			}
			if (remoteTrack != null) {
				foreach (var input in remoteTrack.Inputs) {
					_Element.AddOutput(input);
				}
				foreach (var decoder in remoteTrack.FindElements<VideoDecoder>(true)) {
					decoder.OnKeyFrameRequest += reason => RaiseKeyFrameRequest(new[] { RemoteSynchronizationSource });
				}
			}
			LocalDirection = Compose(localTrack != null, remoteTrack != null);
		}

		/// <summary>
		/// Raised with the SSRCs of a key-frame request that cannot be sent, or that reaches a
		/// stream with no encoder to take it.
		/// </summary>
		public event Action1<long[]> OnDiscardKeyFrameRequest;

		public bool Vp8Disabled {
			get { return GetCodecDisabled("VP8"); }
			set { SetCodecDisabled("VP8", value); }
		}

		public bool Vp9Disabled {
			get { return GetCodecDisabled("VP9"); }
			set { SetCodecDisabled("VP9", value); }
		}

		public bool H264Disabled {
			get { return GetCodecDisabled("H264"); }
			set { SetCodecDisabled("H264", value); }
		}

		public bool H265Disabled {
			get { return GetCodecDisabled("H265"); }
			set { SetCodecDisabled("H265", value); }
		}

		public VideoTrack LocalTrack { get; private set; }

		public VideoTrack RemoteTrack { get; private set; }

		internal override FormatInfo[] LocalFormats {
			get { return LocalTrack == null ? new FormatInfo[0] : LocalTrack.Outputs.Select(o => new FormatInfo(o.OutputFormat.Name, o.OutputFormat.ClockRate, 0)).ToArray(); }
		}

		internal override FormatInfo[] RemoteFormats {
			get { return RemoteTrack == null ? new FormatInfo[0] : RemoteTrack.Inputs.Select(i => new FormatInfo(i.InputFormat.Name, i.InputFormat.ClockRate, 0)).ToArray(); }
		}

		internal override IMediaElement[] LocalEncoders {
			get { return LocalEncoderElements.Cast<IMediaElement>().ToArray(); }
		}

		private VideoEncoder[] LocalEncoderElements {
			get { return LocalTrack == null ? new VideoEncoder[0] : LocalTrack.FindElements<VideoEncoder>(true).ToArray(); }
		}

		internal override EncodingInfo GetEncoding(IMediaElement encoder) {
			return new EncodingInfo { SynchronizationSource = LocalSynchronizationSource, Bitrate = ((VideoEncoder)encoder).TargetBitrate, Deactivated = encoder.Deactivated };
		}

		internal override string LocalTrackId {
			get { return LocalTrack == null ? null : LocalTrack.Id; }
		}

		internal override string RemoteTrackId {
			get { return RemoteTrack == null ? null : RemoteTrack.Id; }
		}

		/// <summary>
		/// Asks the other side for a key frame (its encoders then make the next frame one); the
		/// request is discarded here when it cannot be sent.
		/// </summary>
		public void RaiseKeyFrameRequest(long[] synchronizationSources) {
			if (Connection == null || !Connection.SendControl(Index, Message.CreateKeyFrameRequestMessage(synchronizationSources))) {
				OnDiscardKeyFrameRequest?.Invoke(synchronizationSources);
			}
		}

		internal override void ReceiveControl(Message message) {
			if (message.Type != MessageType.KeyFrameRequest) {
				base.ReceiveControl(message);
				return;
			}
			var encoders = LocalEncoderElements;
			foreach (var encoder in encoders) {
				encoder.ForceKeyFrame = true;
			}
			if (encoders.Length == 0) {
				OnDiscardKeyFrameRequest?.Invoke(JsonSerializer.DeserializeLongArray(message.Payload));
			}
		}

		/// <summary>
		/// The encoders take the asked bitrate as their target, within the send limit when set.
		/// </summary>
		internal override bool ApplyBitrateRequest(BitrateRequest bitrateRequest) {
			var encoders = LocalEncoderElements;
			foreach (var encoder in encoders) {
				encoder.TargetBitrate = SendLimit > 0 ? System.Math.Min(bitrateRequest.Bitrate, SendLimit) : bitrateRequest.Bitrate;
			}
			return encoders.Length > 0;
		}

		internal override void ApplySendLimit() {
			var limit = SendLimit;
			foreach (var encoder in LocalEncoderElements) {
				if (limit > 0 && (encoder.TargetBitrate <= 0 || encoder.TargetBitrate > limit)) {
					encoder.TargetBitrate = limit;
				}
			}
		}

		internal override void RaiseReceived(FormatInfo format, DataBuffer payload, RtpPacketHeader header) {
			_Element.Raise(new VideoFrame(new VideoBuffer(0, 0, payload, new VideoFormat(format.Name))) { Timestamp = header.Timestamp });
		}

		/// <summary>
		/// Each encoded frame goes as one packet, stamped with the 90 kHz time since the stream
		/// started.
		/// </summary>
		private void Send(VideoBuffer buffer) {
			Send(buffer.Format.Name, buffer.Format.ClockRate, buffer.DataBuffer, _Clock.ElapsedMilliseconds * 90, true);
		}

		private class Element : VideoPipe, IStream {
			private readonly VideoStream _Stream;

			public Element(VideoStream stream) : base(null, null) {
				_Stream = stream;
			}

			public override string Label {
				get { return "Video Stream"; }
			}

			protected override void DoProcessFrame(VideoFrame frame, VideoBuffer inputBuffer) {
				_Stream.Send(inputBuffer);
			}

			public void Raise(VideoFrame frame) {
				RaiseFrame(frame);
			}
		}
	}
}
