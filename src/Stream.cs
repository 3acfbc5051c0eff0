namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// One media section of a connection. The local direction is what this side wants; the
	/// remote direction is what the other side's description states; Direction is what the two
	/// allow together.
	/// </summary>
	public abstract class Stream {
		private StreamDirection _LocalDirection = StreamDirection.SendReceive;
		private StreamDirection _RemoteDirection = StreamDirection.Unset;
		private StreamState _State = StreamState.New;

		protected Stream(StreamType type) {
			Type = type;
			Id = Utility.GenerateId();
		}

		public string Id { get; private set; }

		public string ExternalId { get; set; }

		public virtual string Label {
			get { return Type.ToString() + " Stream"; }
		}

		public string Tag { get; set; }

		public StreamType Type { get; private set; }

		/// <summary>
		/// The "a=mid" of the stream's media section, once the connection has placed it.
		/// </summary>
		public string MediaDescriptionId { get; internal set; }

		public event Action0 OnStateChange;

		public event Action0 OnDirectionChange;

		public StreamState State {
			get { return _State; }
			internal set {
				if (_State != value) {
					_State = value;
					OnStateChange?.Invoke();
				}
			}
		}

		public StreamDirection LocalDirection {
			get { return _LocalDirection; }
			set { SetDirections(value, _RemoteDirection); }
		}

		public StreamDirection RemoteDirection {
			get { return _RemoteDirection; }
			internal set { SetDirections(_LocalDirection, value); }
		}

		/// <summary>
		/// This side sends only where it wants to and the other side receives, and the other way
		/// round; the local direction until the other side has stated one.
		/// </summary>
		public StreamDirection Direction {
			get {
				if (_RemoteDirection == StreamDirection.Unset) {
					return _LocalDirection;
				}
				return Compose(LocalSend && RemoteReceive, LocalReceive && RemoteSend);
			}
		}

		public bool LocalSend {
			get { return Sends(_LocalDirection); }
			set { LocalDirection = Compose(value, LocalReceive); }
		}

		public bool LocalReceive {
			get { return Receives(_LocalDirection); }
			set { LocalDirection = Compose(LocalSend, value); }
		}

		public bool RemoteSend {
			get { return Sends(_RemoteDirection); }
		}

		public bool RemoteReceive {
			get { return Receives(_RemoteDirection); }
		}

		/// <summary>
		/// Asks for a new local direction, taken into the next offer or answer. Null when it is
		/// taken; the error otherwise.
		/// </summary>
		public virtual Error ChangeDirection(StreamDirection newDirection) {
			if (newDirection == StreamDirection.Unset) {
				return new Error(ErrorCode.StreamDirectionMismatch, new System.Exception("A stream's direction cannot be changed to Unset."));
			}
			LocalDirection = newDirection;
			return null;
		}

		internal Connection Connection { get; set; }

		/// <summary>
		/// The stream's place among the connection's media sections.
		/// </summary>
		internal int Index { get; set; }

		internal abstract Sdp.MediaDescription CreateSdpMediaDescription(Sdp.Message sdpMessage, bool isOffer, DtlsParameters dtlsParameters);

		internal abstract Error ProcessSdpMediaDescription(Sdp.Message sdpMessage, int index, bool isLocalDescription, bool isOffer);

		private void SetDirections(StreamDirection local, StreamDirection remote) {
			var direction = Direction;
			_LocalDirection = local;
			_RemoteDirection = remote;
			if (Direction != direction) {
				OnDirectionChange?.Invoke();
			}
		}

		internal static bool Sends(StreamDirection direction) {
			return direction == StreamDirection.SendReceive || direction == StreamDirection.SendOnly;
		}

		internal static bool Receives(StreamDirection direction) {
			return direction == StreamDirection.SendReceive || direction == StreamDirection.ReceiveOnly;
		}

		internal static StreamDirection Compose(bool send, bool receive) {
			return send ? (receive ? StreamDirection.SendReceive : StreamDirection.SendOnly) : (receive ? StreamDirection.ReceiveOnly : StreamDirection.Inactive);
		}
	}
}
