using System;

namespace VALMEBEX.LiveSwitch.Ice
{
	/// <summary>
	/// A local and a remote candidate checked together. The stand-in wire checks a pair with a
	/// check datagram (see stubs/Wire.cs): a pair in progress re-sends it every tick until the
	/// answer comes (Succeeded) or its attempts run out (Failed).
	/// </summary>
	internal class CandidatePair
	{
		private CandidatePairState _State = CandidatePairState.New;

		public CandidatePair(Candidate local, Candidate remote, bool controlling)
		{
			Local = local;
			Remote = remote;
			Controlling = controlling;
		}

		public Candidate Local { get; set; }

		public Candidate Remote { get; private set; }

		public bool Controlling { get; private set; }

		/// <summary>
		/// RFC 8445, 6.1.2.3: 2^32 MIN(G,D) + 2 MAX(G,D) + (G>D?1:0), G the controlling side's
		/// candidate priority and D the controlled side's.
		/// </summary>
		public long Priority
		{
			get
			{
				long g = Controlling ? Local.Priority : Remote.Priority;
				long d = Controlling ? Remote.Priority : Local.Priority;
				return (Math.Min(g, d) << 32) + 2 * Math.Max(g, d) + (g > d ? 1 : 0);
			}
		}

		public CandidatePairState State
		{
			get { return _State; }
			set
			{
				_State = value;
				if (value != CandidatePairState.InProgress)
				{
					ChecksSent = 0;
				}
			}
		}

		/// <summary>
		/// Check datagrams sent since the pair went in progress.
		/// </summary>
		public int ChecksSent { get; set; }

		public bool AwaitingOriginalRelayPermissions { get; set; }

		public Action1<CandidatePair> OnOriginalRelayPermissionsObtained { get; set; }

		/// <summary>
		/// The wire asks no relay for permissions, so they are there at once.
		/// </summary>
		public void StartPermissionRequests()
		{
			var handler = OnOriginalRelayPermissionsObtained;
			AwaitingOriginalRelayPermissions = false;
			if (handler != null)
			{
				handler(this);
			}
		}

		public void CancelConnectivityCheck()
		{
			ChecksSent = 0;
		}

		public void Stop()
		{
			State = CandidatePairState.Closed;
		}

		public static string ToString(Candidate local, Candidate remote)
		{
			return string.Format("{0}:{1} -> {2}:{3}", local.IPAddress, local.Port, remote.IPAddress, remote.Port);
		}

		public override string ToString()
		{
			return ToString(Local, Remote);
		}
	}
}
