using System.Linq;
using System.Threading;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// An audio stream between a local track (its encoders' frames are sent) and a remote track
	/// (its decoders get what arrives). Either track may be null for a one-way stream.
	/// </summary>
	public class AudioStream : MediaStream {
		private readonly Element _Element;
		private long _RtpTimestamp;
		private long _LastTimestamp = -1;
		private int _LastSequenceNumber = -1;
		private long _ReceivingEventTimestamp = -1;
		private Dtmf.Tone _ReceivingTone;
		private const string ToneValues = "0123456789*#ABCD";
		private readonly object _ToneLock = new object();

		public AudioStream(AudioTrack localTrack, AudioTrack remoteTrack) : base(StreamType.Audio) {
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
			}
			LocalDirection = Compose(localTrack != null, remoteTrack != null);
		}

		public event Action1<Dtmf.Tone> OnSendDtmfTone;

		public event Action1<Dtmf.Tone> OnSendDtmfToneChange;

		public event Action1<Dtmf.Tone> OnReceiveDtmfTone;

		public event Action1<Dtmf.Tone> OnReceiveDtmfToneChange;

		public bool OpusDisabled {
			get { return GetCodecDisabled("opus"); }
			set { SetCodecDisabled("opus", value); }
		}

		public bool G722Disabled {
			get { return GetCodecDisabled("G722"); }
			set { SetCodecDisabled("G722", value); }
		}

		public bool PcmuDisabled {
			get { return GetCodecDisabled("PCMU"); }
			set { SetCodecDisabled("PCMU", value); }
		}

		public bool PcmaDisabled {
			get { return GetCodecDisabled("PCMA"); }
			set { SetCodecDisabled("PCMA", value); }
		}

		public AudioTrack LocalTrack { get; private set; }

		public AudioTrack RemoteTrack { get; private set; }

		internal override FormatInfo[] LocalFormats {
			get { return LocalTrack == null ? new FormatInfo[0] : LocalTrack.Outputs.Select(o => Format(o.OutputFormat)).ToArray(); }
		}

		internal override FormatInfo[] RemoteFormats {
			get { return RemoteTrack == null ? new FormatInfo[0] : RemoteTrack.Inputs.Select(i => Format(i.InputFormat)).ToArray(); }
		}

		internal override IMediaElement[] LocalEncoders {
			get { return LocalTrack == null ? new IMediaElement[0] : LocalTrack.Outputs.Cast<IMediaElement>().ToArray(); }
		}

		internal override EncodingInfo GetEncoding(IMediaElement encoder) {
			return new EncodingInfo { SynchronizationSource = LocalSynchronizationSource, Deactivated = encoder.Deactivated };
		}

		internal override string LocalTrackId {
			get { return LocalTrack == null ? null : LocalTrack.Id; }
		}

		internal override string RemoteTrackId {
			get { return RemoteTrack == null ? null : RemoteTrack.Id; }
		}

		/// <summary>
		/// DTMF goes as RFC 4733 telephone events at the clock rate of Opus.
		/// </summary>
		internal override FormatInfo[] EventFormats {
			get { return new[] { new FormatInfo("telephone-event", 48000, 1) }; }
		}

		public bool InsertDtmfTone(Dtmf.Tone dtmfTone) {
			return InsertDtmfTones(new[] { dtmfTone });
		}

		/// <summary>
		/// Sends the tones one after another, in the background, after any tones sent before; false
		/// when telephone events were not agreed on, the stream is not connected, or a value is not a
		/// DTMF digit.
		/// </summary>
		public bool InsertDtmfTones(Dtmf.Tone[] dtmfTones) {
			var payloadType = EventPayloadType;
			if (payloadType < 0 || State != StreamState.Connected || dtmfTones.Any(t => t.Value == null || t.Value.Length != 1 || ToneValues.IndexOf(t.Value) < 0)) {
				return false;
			}
			new Thread(() => {
				lock (_ToneLock) {
					foreach (var tone in dtmfTones) {
						SendTone(payloadType, tone);
						Thread.Sleep(50);
					}
				}
			}) { IsBackground = true }.Start();
			return true;
		}

		// A start packet with the marker, an update every 50 ms, and the end packet three times.
		private void SendTone(int payloadType, Dtmf.Tone tone) {
			var timestamp = Interlocked.Add(ref _RtpTimestamp, tone.Duration * 48 + 960) - tone.Duration * 48;
			OnSendDtmfToneChange?.Invoke(tone);
			for (var elapsed = 0; ; elapsed = System.Math.Min(elapsed + 50, tone.Duration)) {
				var end = elapsed == tone.Duration;
				for (var i = 0; i < (end ? 3 : 1); i++) {
					var payload = DataBuffer.Wrap(new byte[4]);
					payload.Write8(ToneValues.IndexOf(tone.Value), 0);
					payload.Write8((end ? 0x80 : 0) | 10, 1);
					payload.Write16(elapsed * 48, 2);
					SendPacket(payloadType, payload, timestamp, elapsed == 0);
				}
				if (end) {
					break;
				}
				Thread.Sleep(50);
			}
			OnSendDtmfToneChange?.Invoke(new Dtmf.Tone("", 0));
			OnSendDtmfTone?.Invoke(tone);
		}

		private void ReceiveTone(DataBuffer payload, long timestamp) {
			var tone = new Dtmf.Tone(ToneValues[payload.Read8(0) & 0x0F].ToString(), payload.Read16(2) / 48);
			var end = (payload.Read8(1) & 0x80) != 0;
			if (timestamp != _ReceivingEventTimestamp) {
				_ReceivingEventTimestamp = timestamp;
				_ReceivingTone = tone;
				OnReceiveDtmfToneChange?.Invoke(tone);
			}
			if (end && _ReceivingTone != null) {
				_ReceivingTone = null;
				OnReceiveDtmfToneChange?.Invoke(new Dtmf.Tone("", 0));
				OnReceiveDtmfTone?.Invoke(tone);
			}
		}

		private static FormatInfo Format(AudioFormat format) {
			return new FormatInfo(format.Name, format.ClockRate, format.ChannelCount);
		}

		/// <summary>
		/// The frame's duration comes from the timestamp step since the packet before it, or 20 ms
		/// after a gap in the sequence numbers.
		/// </summary>
		internal override void RaiseReceived(FormatInfo format, DataBuffer payload, RtpPacketHeader header) {
			if (EventFormats[0].IsEquivalent(format)) {
				ReceiveTone(payload, header.Timestamp);
				return;
			}
			var duration = 20.0;
			if (_LastTimestamp != -1 && header.SequenceNumber == ((_LastSequenceNumber + 1) & 0xFFFF)) {
				duration = (uint)(header.Timestamp - _LastTimestamp) * 1000.0 / format.ClockRate;
			}
			_LastTimestamp = header.Timestamp;
			_LastSequenceNumber = header.SequenceNumber;
			var buffer = new AudioBuffer(payload, new AudioFormat(format.Name, format.ClockRate, format.ChannelCount));
			_Element.Raise(new AudioFrame(duration, buffer) { Timestamp = header.Timestamp });
		}

		private void Send(AudioFrame frame, AudioBuffer buffer) {
			var format = buffer.Format;
			var step = (long)(frame.Duration * format.ClockRate / 1000);
			Send(format.Name, format.ClockRate, buffer.DataBuffer, Interlocked.Add(ref _RtpTimestamp, step) - step, false);
		}

		/// <summary>
		/// The stream's place in the pipeline: it takes the newest buffer of each frame.
		/// </summary>
		private class Element : AudioPipe, IStream {
			private readonly AudioStream _Stream;

			public Element(AudioStream stream) : base(null, null) {
				_Stream = stream;
			}

			public override string Label {
				get { return "Audio Stream"; }
			}

			protected override void DoProcessFrame(AudioFrame frame, AudioBuffer inputBuffer) {
				_Stream.Send(frame, inputBuffer);
			}

			public void Raise(AudioFrame frame) {
				RaiseFrame(frame);
			}
		}
	}
}
