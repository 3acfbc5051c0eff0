using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using VALMEBEX.LiveSwitch.Ice;

namespace VALMEBEX.LiveSwitch {
	/// <summary>
	/// A peer connection: its streams' media sections are offered and answered as SDP, its host
	/// candidate is paired with the other side's in the ICE check list, and once a pair answers its
	/// checks the streams' media and messages flow over it. The network under it is the stand-in
	/// wire (stubs/Wire.cs). Events are raised in order on the connection's own thread.
	/// </summary>
	public class Connection {
		private readonly object _Lock;
		private readonly CheckList _CheckList;
		private readonly Stream[] _Streams;
		private readonly Wire _Wire;
		private readonly Candidate _LocalCandidate;
		private readonly DispatchQueue<Action0> _Events;
		private readonly List<IceServer> _IceServers = new List<IceServer>();
		private Timer _Timer;
		private CandidatePair _SelectedPair;
		private DateTime _Started;
		private long _SessionVersion;
		private string _ExternalId;
		private ConnectionState _State = ConnectionState.New;
		private IceGatheringState _GatheringState = IceGatheringState.New;
		private IceConnectionState _IceConnectionState = IceConnectionState.New;
		private SignallingState _SignallingState = SignallingState.New;
		private ConnectionState _RaisedState = ConnectionState.New;
		private IceGatheringState _RaisedGatheringState = IceGatheringState.New;
		private IceConnectionState _RaisedIceConnectionState = IceConnectionState.New;
		private SignallingState _RaisedSignallingState = SignallingState.New;

		/// <summary>
		/// The lock object is shared with the connection's ICE check list.
		/// </summary>
		public Connection(object lockObject, Stream[] streams) {
			_Lock = lockObject;
			_CheckList = new CheckList(lockObject);
			_Streams = streams;
			_Events = new DispatchQueue<Action0>(action => action());
			Id = Utility.GenerateId();
			CanonicalName = Utility.GenerateId();
			TieBreaker = Utility.GenerateId();
			for (var i = 0; i < streams.Length; i++) {
				streams[i].Connection = this;
				streams[i].Index = i;
				streams[i].MediaDescriptionId = i.ToString();
			}
			_Wire = new Wire { OnCheck = ReceiveCheck, OnRtp = ReceiveRtp, OnData = ReceiveData, OnControl = ReceiveControl, OnClose = () => Close(false) };
			_LocalCandidate = new Candidate {
				Foundation = "1",
				Priority = Candidate.CalculatePriority(CandidateType.Host, 65535, 1),
				IPAddress = _Wire.IPAddress,
				Port = _Wire.Port,
				Type = CandidateType.Host,
				SdpMediaId = "0"
			};
		}

		public string Id { get; private set; }

		public string CanonicalName { get; private set; }

		public string TieBreaker { get; set; }

		/// <summary>
		/// Milliseconds to reach the connected state after the local description is set, or fail.
		/// </summary>
		public int Timeout { get; set; } = 15000;

		public int DeadStreamTimeout { get; set; } = 15000;

		public bool LegacyTimeout { get; set; }

		public IceGatherPolicy IceGatherPolicy { get; set; }

		public TrickleIcePolicy TrickleIcePolicy { get; set; } = TrickleIcePolicy.FullTrickle;

		public BundlePolicy BundlePolicy { get; set; } = BundlePolicy.MaxBundle;

		public Error Error { get; set; }

		/// <summary>
		/// The id of the connection at the other end, learnt from its checks.
		/// </summary>
		public string RemoteConnectionId { get; private set; }

		public event Action2<string, string> OnExternalIdChange;

		public string ExternalId {
			get { return _ExternalId; }
			set {
				var old = _ExternalId;
				_ExternalId = value;
				if (old != value) {
					Raise(() => OnExternalIdChange?.Invoke(old, value));
				}
			}
		}

		public Stream[] Streams {
			get { return (Stream[])_Streams.Clone(); }
		}

		public IceServer[] IceServers {
			get { return _IceServers.ToArray(); }
			set {
				_IceServers.Clear();
				AddIceServers(value);
			}
		}

		public IceServer IceServer {
			get { return _IceServers.FirstOrDefault(); }
			set { IceServers = value == null ? new IceServer[0] : new[] { value }; }
		}

		public void AddIceServer(IceServer iceServer) {
			_IceServers.Add(iceServer);
		}

		public void AddIceServers(IceServer[] iceServers) {
			if (iceServers != null) {
				_IceServers.AddRange(iceServers);
			}
		}

		public void RemoveIceServer(IceServer iceServer) {
			_IceServers.RemoveAll(s => s.IsEquivalent(iceServer));
		}

		public void RemoveIceServers(IceServer[] iceServers) {
			foreach (var iceServer in iceServers) {
				RemoveIceServer(iceServer);
			}
		}

		public SessionDescription LocalDescription { get; private set; }

		public SessionDescription RemoteDescription { get; private set; }

		public event Action2<Connection, SessionDescription> OnLocalDescription;

		public event Action2<Connection, SessionDescription> OnRemoteDescription;

		public event Action2<Connection, Candidate> OnLocalCandidate;

		public event Action2<Connection, Candidate> OnRemoteCandidate;

		public event Action1<Connection> OnStateChange;

		public event Action1<Connection> OnGatheringStateChange;

		public event Action1<Connection> OnIceConnectionStateChange;

		public event Action1<Connection> OnSignallingStateChange;

		/// <summary>
		/// The states as the events raised so far tell them: a handler reads the state its event is
		/// about.
		/// </summary>
		public ConnectionState State {
			get { return _RaisedState; }
		}

		public IceGatheringState GatheringState {
			get { return _RaisedGatheringState; }
		}

		public IceConnectionState IceConnectionState {
			get { return _RaisedIceConnectionState; }
		}

		public SignallingState SignallingState {
			get { return _RaisedSignallingState; }
		}

		internal bool IsConnected {
			get { return _State == ConnectionState.Connected; }
		}

		public Future<SessionDescription> CreateOffer() {
			return CreateDescription(SessionDescriptionType.Offer);
		}

		/// <summary>
		/// Needs the other side's offer.
		/// </summary>
		public Future<SessionDescription> CreateAnswer() {
			if (RemoteDescription == null || !RemoteDescription.IsOffer) {
				return Rejected<SessionDescription>("An answer needs a remote offer.");
			}
			return CreateDescription(SessionDescriptionType.Answer);
		}

		/// <summary>
		/// Each stream builds its section through its media description manager; the sections are
		/// bundled on the one transport. Without trickle ICE the host candidate is in the sections.
		/// </summary>
		private Future<SessionDescription> CreateDescription(SessionDescriptionType type) {
			if (_State == ConnectionState.Closed || _State == ConnectionState.Failed) {
				return Rejected<SessionDescription>("The connection is " + _State + ".");
			}
			var isOffer = type == SessionDescriptionType.Offer;
			var message = Sdp.Message.Parse(string.Format("v=0\r\no=- {0} {1} IN IP4 {2}\r\ns=-\r\nc=IN IP4 {2}\r\nt=0 0\r\n", Id.GetHashCode() & 0x7FFFFFFF, Interlocked.Increment(ref _SessionVersion), _Wire.IPAddress));
			if (BundlePolicy != BundlePolicy.Disabled) {
				message.AddSessionAttribute(new Sdp.GenericAttribute("group", "BUNDLE " + string.Join(" ", _Streams.Select(s => s.MediaDescriptionId))));
			}
			var dtlsParameters = new DtlsParameters { FingerprintAlgorithm = "sha-256", Fingerprint = _Wire.Fingerprint, Setup = isOffer ? "actpass" : "active" };
			foreach (var stream in _Streams) {
				var description = stream.CreateSdpMediaDescription(message, isOffer, dtlsParameters);
				description.AddMediaAttribute(new Sdp.GenericAttribute("mid", stream.MediaDescriptionId));
				if (TrickleIcePolicy == TrickleIcePolicy.NotSupported) {
					description.AddMediaAttribute(_LocalCandidate.ToAttribute());
				}
				message.AddMediaDescription(description);
			}
			var promise = new Promise<SessionDescription>();
			promise.Resolve(new SessionDescription(type, message));
			return promise;
		}

		public Future<SessionDescription> SetLocalDescription(SessionDescription sessionDescription) {
			var error = Process(sessionDescription, true);
			if (error != null) {
				return Rejected<SessionDescription>(error);
			}
			LocalDescription = sessionDescription;
			Raise(() => OnLocalDescription?.Invoke(this, sessionDescription));
			SetSignallingState(sessionDescription.IsOffer ? SignallingState.HaveLocalOffer : SignallingState.Stable);
			Start();
			if (_GatheringState == IceGatheringState.New) {
				SetGatheringState(IceGatheringState.Gathering);
				if (TrickleIcePolicy != TrickleIcePolicy.NotSupported) {
					Raise(() => OnLocalCandidate?.Invoke(this, _LocalCandidate));
				}
				SetGatheringState(IceGatheringState.Complete);
			}
			return Resolved(sessionDescription);
		}

		/// <summary>
		/// A section that breaks its stream's rules rejects the description with the manager's
		/// error. Candidates in the sections are added as remote candidates.
		/// </summary>
		public Future<SessionDescription> SetRemoteDescription(SessionDescription sessionDescription) {
			var error = Process(sessionDescription, false);
			if (error != null) {
				Error = error;
				return Rejected<SessionDescription>(error);
			}
			RemoteDescription = sessionDescription;
			Raise(() => OnRemoteDescription?.Invoke(this, sessionDescription));
			SetSignallingState(sessionDescription.IsOffer ? SignallingState.HaveRemoteOffer : SignallingState.Stable);
			Start();
			foreach (var description in sessionDescription.SdpMessage.MediaDescriptions) {
				foreach (var attribute in description.MediaAttributes.OfType<Sdp.Ice.CandidateAttribute>()) {
					AddRemoteCandidate(Candidate.FromAttribute(attribute));
				}
			}
			return Resolved(sessionDescription);
		}

		private Error Process(SessionDescription sessionDescription, bool isLocal) {
			var sections = sessionDescription.SdpMessage.MediaDescriptions;
			if (sections.Length != _Streams.Length) {
				return new Error(ErrorCode.Unknown, new Exception(string.Format("The description has {0} media sections for {1} streams.", sections.Length, _Streams.Length)));
			}
			for (var i = 0; i < sections.Length; i++) {
				var error = _Streams[i].ProcessSdpMediaDescription(sessionDescription.SdpMessage, i, isLocal, sessionDescription.IsOffer);
				if (error != null) {
					return error;
				}
			}
			return null;
		}

		/// <summary>
		/// Pairs the candidate with the host candidate and queues the pair for checks.
		/// </summary>
		public Future<Candidate> AddRemoteCandidate(Candidate candidate) {
			var pair = new CandidatePair(_LocalCandidate, candidate, IsControlling);
			lock (_Lock) {
				if (_CheckList.FindMatchingCandidatePair(pair) == null) {
					_CheckList.AddToOrdinaryCheckList(pair);
					Raise(() => OnRemoteCandidate?.Invoke(this, candidate));
				}
			}
			return Resolved(candidate);
		}

		/// <summary>
		/// Ends the connection; the other side learns of it and closes too. False when it was
		/// already closed or failed.
		/// </summary>
		public bool Close() {
			return Close(true);
		}

		private bool Close(bool tellRemote) {
			CandidatePair pair;
			lock (_Lock) {
				if (_State == ConnectionState.Closed || _State == ConnectionState.Closing || _State == ConnectionState.Failing || _State == ConnectionState.Failed) {
					return false;
				}
				pair = _SelectedPair;
				SetState(ConnectionState.Closing, StreamState.Closing);
			}
			if (tellRemote && pair != null) {
				_Wire.SendClose(pair.Remote.IPAddress, pair.Remote.Port);
			}
			Stop(ConnectionState.Closed, StreamState.Closed, DataChannelState.Closed);
			SetSignallingState(SignallingState.Closed);
			Raise(_Events.Destroy);
			return true;
		}

		internal bool IsControlling {
			get { return LocalDescription == null ? RemoteDescription == null : LocalDescription.IsOffer; }
		}

		private void Start() {
			lock (_Lock) {
				if (_State == ConnectionState.New) {
					_Started = DateTime.UtcNow;
					SetState(ConnectionState.Initializing, StreamState.Initializing);
					_Timer = new Timer(Tick, null, 20, 20);
				}
				if (_State == ConnectionState.Initializing && LocalDescription != null && RemoteDescription != null) {
					SetState(ConnectionState.Connecting, StreamState.Connecting);
					SetIceConnectionState(IceConnectionState.Checking);
				}
			}
		}

		/// <summary>
		/// Every tick, while connected, the streams look for encodings turned off or on. Once both
		/// descriptions are set, one waiting pair goes in progress, and every pair in progress sends its check
		/// again; after 50 unanswered checks a pair fails. The connection fails when every pair has
		/// failed, or when it is not connected within Timeout.
		/// </summary>
		private void Tick(object state) {
			lock (_Lock) {
				if (_State == ConnectionState.Connected) {
					foreach (var stream in _Streams.OfType<MediaStream>()) {
						Raise(stream.CheckEncodings);
					}
				}
				if (_State != ConnectionState.Initializing && _State != ConnectionState.Connecting) {
					return;
				}
				if (_State == ConnectionState.Connecting) {
					var waiting = _CheckList.GetWaitingCandidatePair();
					if (waiting != null) {
						waiting.State = CandidatePairState.InProgress;
					}
					foreach (var pair in _CheckList.CandidatePairs.Where(p => p.State == CandidatePairState.InProgress)) {
						if (++pair.ChecksSent > 50) {
							pair.State = CandidatePairState.Failed;
						} else {
							_Wire.SendCheck(pair.Remote.IPAddress, pair.Remote.Port, false, Id);
						}
					}
				}
				var failed = _CheckList.CandidatePairs.Length > 0 && _CheckList.ConnectivityChecksCompletedAndNoneSucceeded;
				if (!failed && (DateTime.UtcNow - _Started).TotalMilliseconds < Timeout) {
					return;
				}
				Error = new Error(ErrorCode.Unknown, new Exception(failed ? "No candidate pair answered its checks." : "The connection timed out."));
				SetState(ConnectionState.Failing, StreamState.Failing);
			}
			SetIceConnectionState(IceConnectionState.Failed);
			Stop(ConnectionState.Failed, StreamState.Failed, DataChannelState.Failed);
		}

		private void Stop(ConnectionState state, StreamState streamState, DataChannelState channelState) {
			lock (_Lock) {
				if (_Timer != null) {
					_Timer.Dispose();
				}
				_CheckList.Clear();
				_Wire.Close();
				foreach (var stream in _Streams.OfType<DataStream>()) {
					Raise(() => stream.SetChannelStates(channelState));
				}
				SetState(state, streamState);
			}
			if (state == ConnectionState.Closed) {
				SetIceConnectionState(IceConnectionState.Closed);
			}
			if (state == ConnectionState.Failed) {
				Raise(_Events.Destroy);
			}
		}

		/// <summary>
		/// Every check is answered. A check from an address no pair has yet makes a pair with a
		/// peer-reflexive remote candidate; either pair is checked again at once.
		/// </summary>
		private void ReceiveCheck(IPEndPoint remote, bool response, string connectionId) {
			RemoteConnectionId = connectionId;
			var remoteCandidate = new Candidate {
				IPAddress = remote.Address.ToString(),
				Port = remote.Port,
				Type = CandidateType.PeerReflexive,
				Priority = Candidate.CalculatePriority(CandidateType.PeerReflexive, 65535, 1)
			};
			var connected = false;
			lock (_Lock) {
				if (_State != ConnectionState.Initializing && _State != ConnectionState.Connecting && _State != ConnectionState.Connected) {
					return;
				}
				var pair = _CheckList.FindMatchingCandidatePair(_LocalCandidate, remoteCandidate);
				if (!response) {
					_Wire.SendCheck(remoteCandidate.IPAddress, remoteCandidate.Port, true, Id);
					_CheckList.AddToTriggeredCheckList(pair ?? new CandidatePair(_LocalCandidate, remoteCandidate, IsControlling), pair != null);
				} else if (pair != null && pair.State != CandidatePairState.Closed) {
					pair.State = CandidatePairState.Succeeded;
					if (_SelectedPair == null && _State == ConnectionState.Connecting) {
						_SelectedPair = pair;
						connected = true;
					}
				}
			}
			if (connected) {
				Connected();
			}
		}

		/// <summary>
		/// The one transport every stream is bundled on; RTCP is multiplexed on it.
		/// </summary>
		internal TransportStats GetTransportStats() {
			var transport = new TransportStats { Id = Id + "-transport", Timestamp = DateTime.UtcNow, BytesSent = _Wire.BytesSent, BytesReceived = _Wire.BytesReceived };
			transport.RtcpTransport = transport;
			return transport;
		}

		public TransportInfo TransportInfo {
			get { return new TransportInfo(GetTransportStats(), null); }
		}

		/// <summary>
		/// What has passed so far: bytes on the transport, packets and frames of each media
		/// stream, messages of the data stream.
		/// </summary>
		public Future<ConnectionStats> GetStats() {
			var transport = GetTransportStats();
			var dataStream = _Streams.OfType<DataStream>().FirstOrDefault();
			return Resolved(new ConnectionStats {
				Id = Id,
				Timestamp = transport.Timestamp,
				Transports = new[] { transport },
				AudioStreams = _Streams.OfType<AudioStream>().Select(s => s.GetStats(transport)).ToArray(),
				VideoStreams = _Streams.OfType<VideoStream>().Select(s => s.GetStats(transport)).ToArray(),
				DataStream = dataStream == null ? null : dataStream.GetStats(transport)
			});
		}

		/// <summary>
		/// What arrives is taken once connecting: the other side may have its answered check, and
		/// send, a moment before this side has.
		/// </summary>
		private bool Receiving {
			get { return _State == ConnectionState.Connecting || _State == ConnectionState.Connected; }
		}

		private void Connected() {
			lock (_Lock) {
				if (_State != ConnectionState.Connecting) {
					return;
				}
				SetIceConnectionState(IceConnectionState.Connected);
				foreach (var stream in _Streams.OfType<DataStream>()) {
					Raise(() => stream.SetChannelStates(DataChannelState.Connected));
				}
				SetState(ConnectionState.Connected, StreamState.Connected);
			}
		}

		private void ReceiveRtp(int index, DataBuffer packet) {
			var stream = index < _Streams.Length ? _Streams[index] as MediaStream : null;
			if (stream != null && Receiving) {
				stream.Receive(packet);
			}
		}

		private void ReceiveData(int index, string label, DataMessage message) {
			var stream = index < _Streams.Length ? _Streams[index] as DataStream : null;
			if (stream != null && Receiving) {
				stream.Receive(label, message);
			}
		}

		private void ReceiveControl(int index, string messageJson) {
			var stream = index < _Streams.Length ? _Streams[index] as MediaStream : null;
			if (stream != null && Receiving) {
				stream.ReceiveControl(Message.FromJson(messageJson));
			}
		}

		/// <summary>
		/// False when there is no connected pair to send it on.
		/// </summary>
		internal bool SendControl(int index, Message message) {
			var pair = _SelectedPair;
			if (pair == null || _State != ConnectionState.Connected) {
				return false;
			}
			_Wire.SendControl(pair.Remote.IPAddress, pair.Remote.Port, index, message.ToJson());
			return true;
		}

		internal void SendRtp(int index, byte[] packet) {
			var pair = _SelectedPair;
			if (pair != null && _State == ConnectionState.Connected) {
				_Wire.SendRtp(pair.Remote.IPAddress, pair.Remote.Port, index, packet);
			}
		}

		internal void SendData(int index, string label, DataMessage message) {
			var pair = _SelectedPair;
			if (pair != null) {
				_Wire.SendData(pair.Remote.IPAddress, pair.Remote.Port, index, label, Id, message);
			}
		}

		private void SetState(ConnectionState state, StreamState streamState) {
			if (_State != state) {
				_State = state;
				Raise(() => {
					_RaisedState = state;
					OnStateChange?.Invoke(this);
				});
				foreach (var stream in _Streams) {
					Raise(() => stream.State = streamState);
				}
			}
		}

		private void SetGatheringState(IceGatheringState state) {
			lock (_Lock) {
				_GatheringState = state;
				Raise(() => {
					_RaisedGatheringState = state;
					OnGatheringStateChange?.Invoke(this);
				});
			}
		}

		private void SetIceConnectionState(IceConnectionState state) {
			lock (_Lock) {
				if (_IceConnectionState != state) {
					_IceConnectionState = state;
					Raise(() => {
						_RaisedIceConnectionState = state;
						OnIceConnectionStateChange?.Invoke(this);
					});
				}
			}
		}

		private void SetSignallingState(SignallingState state) {
			lock (_Lock) {
				if (_SignallingState != state) {
					_SignallingState = state;
					Raise(() => {
						_RaisedSignallingState = state;
						OnSignallingStateChange?.Invoke(this);
					});
				}
			}
		}

		private void Raise(Action0 action) {
			_Events.Enqueue(action);
		}

		private static Future<T> Resolved<T>(T value) {
			var promise = new Promise<T>();
			promise.Resolve(value);
			return promise;
		}

		private static Future<T> Rejected<T>(string message) {
			var promise = new Promise<T>();
			promise.Reject(new Exception(message));
			return promise;
		}

		private static Future<T> Rejected<T>(Error error) {
			var promise = new Promise<T>();
			promise.Reject(error.Exception ?? new Exception(error.Message));
			return promise;
		}
	}
}
