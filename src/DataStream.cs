using System;
using System.Linq;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// The data section of a connection and its channels. It is always send-and-receive.
	/// </summary>
	public class DataStream : Stream {
		private readonly DataStreamMediaDescriptionManager _Manager = new DataStreamMediaDescriptionManager();

		public DataStream(DataChannel[] channels) : base(StreamType.Application) {
			Channels = channels;
			foreach (var channel in channels) {
				channel.Stream = this;
			}
		}

		public DataChannel[] Channels { get; private set; }

		/// <summary>
		/// The largest message this side takes, as its section states: what one datagram of the
		/// wire carries besides the message's label and sender.
		/// </summary>
		internal const int MaxMessageSize = 65000;

		/// <summary>
		/// The largest message the other side takes, from its section, and the wire carries.
		/// </summary>
		internal long MaxRemoteMessageSize {
			get { return _Manager.MaxMessageSize > 0 ? Math.Min(_Manager.MaxMessageSize, MaxMessageSize) : MaxMessageSize; }
		}

		public override Error ChangeDirection(StreamDirection newDirection) {
			if (newDirection != StreamDirection.SendReceive) {
				return new Error(ErrorCode.StreamDirectionMismatch, new Exception(string.Format("Data streams only support SendReceive direction; {0} was asked for.", newDirection)));
			}
			return base.ChangeDirection(newDirection);
		}

		internal override Sdp.MediaDescription CreateSdpMediaDescription(Sdp.Message sdpMessage, bool isOffer, DtlsParameters dtlsParameters) {
			return _Manager.CreateSdpMediaDescription(new DataStreamMediaDescriptionRequirements {
				SctpPort = 5000,
				MaxMessageSize = MaxMessageSize,
				DtlsParameters = dtlsParameters
			}, sdpMessage, isOffer, false);
		}

		internal override Error ProcessSdpMediaDescription(Sdp.Message sdpMessage, int index, bool isLocalDescription, bool isOffer) {
			var error = _Manager.ProcessSdpMediaDescription(null, sdpMessage, index, isLocalDescription, false, isOffer);
			if (error == null && !isLocalDescription) {
				RemoteDirection = StreamDirection.SendReceive;
			}
			return error;
		}

		public DataStreamInfo Info {
			get {
				var info = new DataStreamInfo { Id = Id };
				if (Connection != null) {
					info.PopulateInfos(GetStats(Connection.GetTransportStats()), null, EventType.ConnectionStats);
				}
				return info;
			}
		}

		public TransportInfo TransportInfo {
			get { return Connection == null ? null : Connection.TransportInfo; }
		}

		/// <summary>
		/// Messages and bytes over all channels.
		/// </summary>
		internal DataStreamStats GetStats(TransportStats transport) {
			return new DataStreamStats {
				Id = Id,
				Timestamp = DateTime.UtcNow,
				Transport = transport,
				MessagesSent = Channels.Sum(c => c.MessagesSent),
				BytesSent = Channels.Sum(c => c.BytesSent),
				MessagesReceived = Channels.Sum(c => c.MessagesReceived),
				BytesReceived = Channels.Sum(c => c.BytesReceived)
			};
		}

		internal void SetChannelStates(DataChannelState state) {
			foreach (var channel in Channels) {
				channel.State = state;
			}
		}

		internal void Send(string label, DataMessage message) {
			Connection.SendData(Index, label, message);
		}

		/// <summary>
		/// A message for a label this side has no channel of is dropped.
		/// </summary>
		internal void Receive(string label, DataMessage message) {
			var channel = Channels.FirstOrDefault(c => c.Label == label);
			if (channel == null) {
				Log.Debug(string.Format("Dropped a data message for unknown channel '{0}'.", label));
				return;
			}
			channel.Receive(message);
		}
	}
}
