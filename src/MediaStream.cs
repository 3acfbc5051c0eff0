using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// An audio or video stream: it offers the formats of the local track's encoders and the
	/// remote track's decoders, sends the local encoders' frames of the format both sides agreed
	/// on as RTP packets, and hands the packets it receives to the remote track's decoders.
	/// </summary>
	public abstract class MediaStream : Stream {
		private static readonly Dictionary<string, int> _PayloadTypes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase) {
			{ "PCMU", 0 }, { "PCMA", 8 }, { "G722", 9 }, { "VP8", 96 }, { "VP9", 98 }, { "H264", 99 }, { "H265", 100 }, { "telephone-event", 101 }, { "opus", 111 }
		};

		private readonly MediaStreamMediaDescriptionManager _Manager = new MediaStreamMediaDescriptionManager();
		private readonly Dictionary<string, bool> _DisabledCodecs = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
		private Dictionary<int, FormatInfo> _ReceivePayloadTypes = new Dictionary<int, FormatInfo>();
		private FormatInfo _SendFormat;
		private int _SendPayloadType;
		private int _SequenceNumber;
		private bool[] _EncodingsDeactivated = new bool[0];

		protected MediaStream(StreamType type) : base(type) {
			LocalSynchronizationSource = new Random().Next(1, int.MaxValue);
		}

		/// <summary>
		/// Codec names in the order this side prefers them; codecs not named follow.
		/// </summary>
		public string[] PreferredCodecs { get; set; }

		public bool GetCodecDisabled(string name) {
			bool disabled;
			return _DisabledCodecs.TryGetValue(name, out disabled) && disabled;
		}

		public void SetCodecDisabled(string name, bool disabled) {
			_DisabledCodecs[name] = disabled;
		}

		/// <summary>
		/// The "b=AS" (kbps) this side writes; -1 writes none.
		/// </summary>
		public int LocalBandwidth { get; set; } = -1;

		/// <summary>
		/// The "b=AS" (kbps) of the other side's section; -1 when it wrote none.
		/// </summary>
		public int RemoteBandwidth { get; private set; } = -1;

		private int _MaxSendBitrate;

		/// <summary>
		/// Caps what the local encoders send (kbps), as the other side's "b=AS" does; 0 sets no cap.
		/// </summary>
		public int MaxSendBitrate {
			get { return _MaxSendBitrate; }
			set {
				_MaxSendBitrate = value;
				ApplySendLimit();
			}
		}

		/// <summary>
		/// The lower of MaxSendBitrate and the other side's bandwidth, where set; 0 when neither is.
		/// </summary>
		internal int SendLimit {
			get {
				var limits = new[] { _MaxSendBitrate, RemoteBandwidth }.Where(l => l > 0).ToArray();
				return limits.Length == 0 ? 0 : limits.Min();
			}
		}

		internal virtual void ApplySendLimit() {
		}

		public int MaxReceiveBitrate { get; set; }

		/// <summary>
		/// Nothing is sent while set, and the section says "a=muted:true".
		/// </summary>
		public bool InputMuted { get; set; }

		/// <summary>
		/// Nothing received is handed on while set.
		/// </summary>
		public bool OutputMuted { get; set; }

		/// <summary>
		/// Whether the other side's section says it mutes its media.
		/// </summary>
		public bool RemoteMuted { get; set; }

		public long LocalSynchronizationSource { get; private set; }

		public long RemoteSynchronizationSource { get; private set; }

		/// <summary>
		/// The format this side sends, once both sides agreed on one.
		/// </summary>
		public FormatInfo SendFormat {
			get { return _SendFormat; }
		}

		public event Action1<EncodingInfo> OnLocalEncodingDisabled;

		public event Action1<EncodingInfo> OnLocalEncodingEnabled;

		/// <summary>
		/// Raised where a bitrate request reaches a stream with no encoder to take it, or cannot be
		/// sent.
		/// </summary>
		public event Action1<BitrateRequest> OnDiscardBitrateRequest;

		/// <summary>
		/// Raised where a bitrate notification reaches the other side (nothing there acts on one),
		/// or cannot be sent.
		/// </summary>
		public event Action1<BitrateNotification> OnDiscardBitrateNotification;

		/// <summary>
		/// The encoding of the other side's media this side asks to receive.
		/// </summary>
		public EncodingInfo RemoteEncoding { get; set; }

		public SimulcastMode SimulcastMode { get; set; }

		private long _PacketsSent, _BytesSent, _PacketsReceived, _BytesReceived;

		internal long PacketsSent {
			get { return Interlocked.Read(ref _PacketsSent); }
		}

		internal long BytesSent {
			get { return Interlocked.Read(ref _BytesSent); }
		}

		internal long PacketsReceived {
			get { return Interlocked.Read(ref _PacketsReceived); }
		}

		internal long BytesReceived {
			get { return Interlocked.Read(ref _BytesReceived); }
		}

		/// <summary>
		/// The local encoders, one encoding each.
		/// </summary>
		internal abstract IMediaElement[] LocalEncoders { get; }

		internal abstract EncodingInfo GetEncoding(IMediaElement encoder);

		/// <summary>
		/// The formats of the local encoders.
		/// </summary>
		internal abstract FormatInfo[] LocalFormats { get; }

		/// <summary>
		/// The formats of the remote decoders.
		/// </summary>
		internal abstract FormatInfo[] RemoteFormats { get; }

		internal abstract void RaiseReceived(FormatInfo format, DataBuffer payload, RtpPacketHeader header);

		/// <summary>
		/// Offered: every format of an encoder or a decoder that is not disabled, preferred ones
		/// first. Answered: those of the offer this side has too, in the offer's order and with its
		/// payload types.
		/// </summary>
		internal override Sdp.MediaDescription CreateSdpMediaDescription(Sdp.Message sdpMessage, bool isOffer, DtlsParameters dtlsParameters) {
			var formats = new List<FormatInfo>();
			var payloadTypes = new List<int>();
			if (isOffer) {
				foreach (var format in LocalFormats.Concat(RemoteFormats).Where(f => !GetCodecDisabled(f.Name)).OrderBy(f => Preference(f.Name)).Concat(EventFormats)) {
					if (!formats.Any(f => f.IsEquivalent(format))) {
						formats.Add(format);
						payloadTypes.Add(_PayloadTypes[format.Name]);
					}
				}
			} else {
				foreach (var pair in _ReceivePayloadTypes) {
					payloadTypes.Add(pair.Key);
					formats.Add(pair.Value);
				}
			}
			return _Manager.CreateSdpMediaDescription(new MediaStreamMediaDescriptionRequirements {
				MediaType = Type == StreamType.Audio ? "audio" : "video",
				PayloadTypes = payloadTypes.ToArray(),
				Formats = formats.ToArray(),
				Direction = isOffer ? LocalDirection : Direction,
				LocalMuted = InputMuted,
				SynchronizationSource = LocalSynchronizationSource,
				CanonicalName = Connection.CanonicalName,
				Bandwidth = LocalBandwidth,
				DtlsParameters = dtlsParameters
			}, sdpMessage, isOffer, false);
		}

		/// <summary>
		/// A remote section sets the remote direction, bandwidth, mute, SSRC, the agreed payload
		/// types (the section's formats this side has an encoder or a decoder for, preferred ones
		/// first) and the one it sends (the first of them it has an encoder for).
		/// </summary>
		internal override Error ProcessSdpMediaDescription(Sdp.Message sdpMessage, int index, bool isLocalDescription, bool isOffer) {
			var error = _Manager.ProcessSdpMediaDescription(null, sdpMessage, index, isLocalDescription, false, isOffer);
			if (error != null || isLocalDescription) {
				return error;
			}
			var description = sdpMessage.MediaDescriptions[index];
			RemoteMuted = _Manager.RemoteMuted;
			var bandwidth = description.ToString().Split('\n').FirstOrDefault(l => l.StartsWith("b=AS:"));
			RemoteBandwidth = bandwidth == null ? -1 : int.Parse(bandwidth.Substring(5).Trim());
			ApplySendLimit();
			var ssrc = description.MediaAttributes.OfType<Sdp.GenericAttribute>().FirstOrDefault(a => a.Name == "ssrc");
			if (ssrc != null) {
				var parts = ssrc.Value.Split(new[] { ' ' }, 2);
				RemoteSynchronizationSource = long.Parse(parts[0]);
				RemoteCanonicalName = parts.Length > 1 && parts[1].StartsWith("cname:") ? parts[1].Substring(6) : null;
			}
			var receive = new Dictionary<int, FormatInfo>();
			_SendFormat = null;
			EventPayloadType = -1;
			foreach (var map in description.MediaAttributes.OfType<Sdp.Rtp.MapAttribute>().OrderBy(m => Preference(m.FormatName))) {
				var format = new FormatInfo(map.FormatName, map.ClockRate, map.FormatParameters != null ? int.Parse(map.FormatParameters) : Type == StreamType.Audio ? 1 : 0);
				if (GetCodecDisabled(format.Name)) {
					continue;
				}
				if (RemoteFormats.Concat(LocalFormats).Concat(EventFormats).Any(f => f.IsEquivalent(format))) {
					receive[map.PayloadType] = format;
				}
				if (EventFormats.Any(f => f.IsEquivalent(format))) {
					EventPayloadType = map.PayloadType;
				}
				if (_SendFormat == null && LocalFormats.Any(f => f.IsEquivalent(format))) {
					_SendFormat = format;
					_SendPayloadType = map.PayloadType;
				}
			}
			_ReceivePayloadTypes = receive;
			RemoteDirection = description.StreamDirection == StreamDirection.Unset ? StreamDirection.SendReceive : description.StreamDirection;
			return null;
		}

		/// <summary>
		/// The canonical name (RTCP CNAME) of the other side, from its section.
		/// </summary>
		public string RemoteCanonicalName { get; private set; }

		public string LocalCanonicalName {
			get { return Connection == null ? null : Connection.CanonicalName; }
		}

		/// <summary>
		/// Sends an encoded buffer of the agreed format as one RTP packet.
		/// </summary>
		internal void Send(string formatName, int clockRate, DataBuffer payload, long timestamp, bool marker) {
			var format = _SendFormat;
			if (format != null && string.Equals(format.Name, formatName, StringComparison.OrdinalIgnoreCase) && format.ClockRate == clockRate) {
				SendPacket(_SendPayloadType, payload, timestamp, marker);
			}
		}

		/// <summary>
		/// The payload type the other side gave an event format (telephone-event); -1 when none.
		/// </summary>
		internal int EventPayloadType { get; private set; } = -1;

		/// <summary>
		/// Formats of events this stream sends and receives itself, not through a codec.
		/// </summary>
		internal virtual FormatInfo[] EventFormats {
			get { return new FormatInfo[0]; }
		}

		/// <summary>
		/// False when nothing may be sent: muted, not sending, or not connected.
		/// </summary>
		internal bool SendPacket(int payloadType, DataBuffer payload, long timestamp, bool marker) {
			if (InputMuted || !Sends(Direction) || Connection == null || !Connection.IsConnected) {
				return false;
			}
			var header = new RtpPacketHeader {
				PayloadType = payloadType,
				SequenceNumber = (Interlocked.Increment(ref _SequenceNumber) - 1) & 0xFFFF,
				Timestamp = timestamp & 0xFFFFFFFFL,
				SynchronizationSource = LocalSynchronizationSource,
				Marker = marker
			};
			var packet = DataBuffer.Wrap(new byte[header.CalculateHeaderLength() + payload.Length]);
			header.WriteTo(packet, 0);
			packet.WriteBytes(payload.ToArray(), header.CalculateHeaderLength());
			Connection.SendRtp(Index, packet.Data);
			Interlocked.Increment(ref _PacketsSent);
			Interlocked.Add(ref _BytesSent, packet.Length);
			return true;
		}

		internal void Receive(DataBuffer packet) {
			var header = RtpPacketHeader.ReadFrom(packet, 0);
			FormatInfo format;
			if (header == null || OutputMuted || !Receives(Direction) || !_ReceivePayloadTypes.TryGetValue(header.PayloadType, out format)) {
				return;
			}
			Interlocked.Increment(ref _PacketsReceived);
			Interlocked.Add(ref _BytesReceived, packet.Length);
			var headerLength = header.CalculateHeaderLength();
			RaiseReceived(format, DataBuffer.Wrap(packet.ReadBytes(headerLength, packet.Length - headerLength)), header);
		}

		/// <summary>
		/// Sent to the other side, where a video stream's encoders take the bitrate as their
		/// target. False, and discarded here, when it cannot be sent.
		/// </summary>
		public bool RaiseBitrateRequest(BitrateRequest bitrateRequest) {
			if (Connection != null && Connection.SendControl(Index, Message.CreateBitrateRequestMessage(bitrateRequest))) {
				return true;
			}
			OnDiscardBitrateRequest?.Invoke(bitrateRequest);
			return false;
		}

		public bool RaiseBitrateNotification(BitrateNotification bitrateNotification) {
			if (Connection != null && Connection.SendControl(Index, Message.CreateBitrateNotificationMessage(bitrateNotification))) {
				return true;
			}
			OnDiscardBitrateNotification?.Invoke(bitrateNotification);
			return false;
		}

		internal virtual void ReceiveControl(Message message) {
			if (message.Type == MessageType.BitrateRequest) {
				foreach (var request in BitrateRequest.FromJsonArray(message.Payload)) {
					if (!ApplyBitrateRequest(request)) {
						OnDiscardBitrateRequest?.Invoke(request);
					}
				}
			} else if (message.Type == MessageType.BitrateNotification) {
				foreach (var notification in BitrateNotification.FromJsonArray(message.Payload)) {
					OnDiscardBitrateNotification?.Invoke(notification);
				}
			}
		}

		/// <summary>
		/// False when no local encoder takes the request.
		/// </summary>
		internal virtual bool ApplyBitrateRequest(BitrateRequest bitrateRequest) {
			return false;
		}

		/// <summary>
		/// Raises the encoding events for the encoders deactivated or activated since the last
		/// check.
		/// </summary>
		internal void CheckEncodings() {
			var encoders = LocalEncoders;
			var deactivated = encoders.Select(e => e.Deactivated).ToArray();
			for (var i = 0; i < encoders.Length && _EncodingsDeactivated.Length == encoders.Length; i++) {
				if (deactivated[i] != _EncodingsDeactivated[i]) {
					(deactivated[i] ? OnLocalEncodingDisabled : OnLocalEncodingEnabled)?.Invoke(GetEncoding(encoders[i]));
				}
			}
			_EncodingsDeactivated = deactivated;
		}

		public MediaStreamInfo Info {
			get {
				var info = new MediaStreamInfo {
					Id = Id,
					Direction = StreamDirectionHelper.DirectionToString(Direction),
					SendMuted = InputMuted,
					SendFormats = _SendFormat == null ? null : new[] { _SendFormat },
					ReceiveFormats = _ReceivePayloadTypes.Values.ToArray(),
					SendEncodings = LocalEncoders.Select(GetEncoding).ToArray(),
					ReceiveEncodings = RemoteEncoding == null ? null : new[] { RemoteEncoding },
					LocalBandwidth = LocalBandwidth,
					RemoteBandwidth = RemoteBandwidth
				};
				if (Connection != null) {
					info.PopulateInfos(GetStats(Connection.GetTransportStats()), null);
				}
				return info;
			}
		}

		public TransportInfo TransportInfo {
			get { return Connection == null ? null : Connection.TransportInfo; }
		}

		/// <summary>
		/// RTCP is multiplexed on the media transport (RFC 5761).
		/// </summary>
		public TransportInfo ControlTransportInfo {
			get { return TransportInfo; }
		}

		/// <summary>
		/// The ids of the local and remote tracks; null where there is none.
		/// </summary>
		internal abstract string LocalTrackId { get; }

		internal abstract string RemoteTrackId { get; }

		/// <summary>
		/// Counts what really passed: each packet carries one frame.
		/// </summary>
		internal MediaStreamStats GetStats(TransportStats transport) {
			var stats = new MediaStreamStats {
				Id = Id,
				Timestamp = DateTime.UtcNow,
				Transport = transport,
				Direction = Direction,
				MaxSendBitrate = MaxSendBitrate,
				MaxReceiveBitrate = MaxReceiveBitrate
			};
			if (LocalTrackId != null) {
				var track = new MediaTrackStats { Id = LocalTrackId, Timestamp = stats.Timestamp, Muted = InputMuted, FramesSent = PacketsSent, SynchronizationSources = new[] { LocalSynchronizationSource } };
				stats.Senders = new[] { new MediaSenderStats { Id = Id + "-sender", Timestamp = stats.Timestamp, PacketsSent = PacketsSent, BytesSent = BytesSent, Track = track } };
			}
			if (RemoteTrackId != null) {
				var track = new MediaTrackStats { Id = RemoteTrackId, Timestamp = stats.Timestamp, Muted = OutputMuted, FramesReceived = PacketsReceived, SynchronizationSources = new[] { RemoteSynchronizationSource } };
				stats.Receivers = new[] { new MediaReceiverStats { Id = Id + "-receiver", Timestamp = stats.Timestamp, PacketsReceived = PacketsReceived, BytesReceived = BytesReceived, Track = track } };
			}
			return stats;
		}

		private int Preference(string name) {
			var index = PreferredCodecs == null ? -1 : Array.FindIndex(PreferredCodecs, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
			return index < 0 ? int.MaxValue : index;
		}
	}
}
