using System;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A labelled channel of messages in a data stream. Both sides open a channel of the same
	/// label; a message sent on one arrives on the other's channel of that label.
	/// </summary>
	public class DataChannel {
		private DataChannelState _State = DataChannelState.New;

		public DataChannel(string label, bool ordered, string subprotocol) {
			Id = Utility.GenerateId();
			Label = label;
			Ordered = ordered;
			Subprotocol = subprotocol;
		}

		public string Id { get; private set; }

		public string Label { get; private set; }

		public bool Ordered { get; private set; }

		public string Subprotocol { get; private set; }

		public event Action1<DataChannel> OnStateChange;

		/// <summary>
		/// Called with each message that arrives.
		/// </summary>
		public Action1<DataChannelReceiveArgs> OnReceive { get; set; }

		public DataChannelState State {
			get { return _State; }
			internal set {
				if (_State != value) {
					_State = value;
					OnStateChange?.Invoke(this);
				}
			}
		}

		internal DataStream Stream { get; set; }

		public long MessagesSent { get; private set; }

		public long BytesSent { get; private set; }

		public long MessagesReceived { get; private set; }

		public long BytesReceived { get; private set; }

		public DataChannelInfo Info {
			get {
				return new DataChannelInfo {
					Id = Id,
					Label = Label,
					Ordered = Ordered,
					Subprotocol = Subprotocol,
					State = State.ToString(),
					MessagesSent = MessagesSent,
					BytesSent = BytesSent,
					MessagesReceived = MessagesReceived,
					BytesReceived = BytesReceived
				};
			}
		}

		public void PrepareAndSendMessage(string data, Promise<object> promise) {
			Send(new DataMessage(data), promise);
		}

		public void PrepareAndSendMessage(DataBuffer data, Promise<object> promise) {
			Send(new DataMessage(data), promise);
		}

		/// <summary>
		/// Sent only while the channel is connected, and only up to the largest message the other
		/// side takes; the promise is rejected otherwise.
		/// </summary>
		private void Send(DataMessage message, Promise<object> promise) {
			if (State != DataChannelState.Connected) {
				promise.Reject(new Exception(string.Format("Data channel '{0}' is {1}, not connected.", Label, State)));
				return;
			}
			if (message.Length > Stream.MaxRemoteMessageSize) {
				promise.Reject(new Exception(string.Format("A message of {0} bytes is larger than the {1} bytes the other side takes.", message.Length, Stream.MaxRemoteMessageSize)));
				return;
			}
			Stream.Send(Label, message);
			MessagesSent++;
			BytesSent += message.Length;
			promise.Resolve(null);
		}

		internal void Receive(DataMessage message) {
			MessagesReceived++;
			BytesReceived += message.Length;
			OnReceive?.Invoke(new DataChannelReceiveArgs(message));
		}
	}
}
