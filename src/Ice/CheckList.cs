using System;
using System.Collections.Generic;
using System.Text;

namespace VALMEBEX.LiveSwitch.Ice
{
	/// <summary>
	/// Holds the candidate pairs in three groups: pairs to re-check first, the ordered ordinary
	/// list, and pairs still waiting on relay permission. All three are keyed by the pair's
	/// ToString().
	/// </summary>
	internal class CheckList
	{
		private object _Lock;

		public CheckList(object lockObject)
		{
			// The lock object comes from the caller so that this list and its owner guard the same
			// state with one monitor.
			_Lock = lockObject;
		}

		private List<CandidatePair> _TriggeredCheckList = new List<CandidatePair>();
		private List<CandidatePair> _OrdinaryCheckList = new List<CandidatePair>();
		private Dictionary<string, CandidatePair> _OrdinaryCheckListHash = new Dictionary<string, CandidatePair>();

		private Dictionary<string, CandidatePair> _WaitingForPermissionRequestResponseHash = new Dictionary<string, CandidatePair>();

		public CandidatePair[] CandidatePairs 
		{
			get
			{
				var toReturn = new List<CandidatePair>();
				lock (_Lock)
				{
					// add normal stuff
					toReturn.AddRange(_OrdinaryCheckList);
					foreach (var pair in _TriggeredCheckList)
					{
						// A pair already in the ordinary list is returned only once, matched by
						// key rather than by instance.
						var key = pair.ToString();
						if (!_OrdinaryCheckListHash.ContainsKey(key))
						{
							toReturn.Add(pair);
						}
					}
					foreach (var pair in _WaitingForPermissionRequestResponseHash.Values)
					{
						var key = pair.ToString();
						if (!_OrdinaryCheckListHash.ContainsKey(key))
						{
							toReturn.Add(pair);
						}
					}
				}
				return toReturn.ToArray();
			}
		}

		public void Clear()
		{
			lock (_Lock)
			{
				foreach (CandidatePair cp in _TriggeredCheckList)
				{
					cp.Stop();
				}
				_TriggeredCheckList.Clear();
				foreach (CandidatePair cp in _OrdinaryCheckList)
				{
					cp.Stop();
				}
				_OrdinaryCheckList.Clear();
				_OrdinaryCheckListHash.Clear();
				foreach (CandidatePair cp in _WaitingForPermissionRequestResponseHash.Values)
				{
					cp.Stop();
				}
				_WaitingForPermissionRequestResponseHash.Clear();
			}
		}

		public CandidatePair GetWaitingCandidatePair()
		{
			CandidatePair ret = null;
			int i = 0;
			bool found = false;
			lock (_Lock)
			{
				//
				// Reorganize the Triggered Check List to remove candidate pairs that are no longer Waiting
				//  - Pairs can become not waiting if the OrdinaryCheckList perfroms an ordinary connectivity check while it is waiting to perform a trigged check
				//
				var pairs = new List<CandidatePair>();
				// Every pair ahead of the first Waiting one is removed, along with that Waiting
				// pair, because it is being handed out now. Pairs after it stay queued.
				for (; (i < _TriggeredCheckList.Count && found == false); i++)
				{
					if (_TriggeredCheckList[i].State == CandidatePairState.Waiting)
					{
						ret = _TriggeredCheckList[i];
						pairs.Add(ret);
						found = true;
					}
					else // remove
					{
						CandidatePair pair = _TriggeredCheckList[i];
						pairs.Add(pair);
					}
				}
				foreach (var pair in pairs)
				{
					_TriggeredCheckList.Remove(pair);
				}
			}


			// The ordinary list is kept in order, so the first Waiting entry is the one with the
			// largest Priority value. It stays in the list, and its state is not changed here.
			if(found == false)
			{
				lock (_Lock)
				{
					i = 0;
					for (; (i < _OrdinaryCheckList.Count && found == false); i++)
					{
						if (_OrdinaryCheckList[i].State == CandidatePairState.Waiting)
						{
							found = true;
							ret = _OrdinaryCheckList[i];
						}
					}
				}
			}
			return ret;
		}

		public bool AllCandidatePairsCompletedAndAtLeastOneSucceeded
		{
			get
			{
				bool allDone = true;
				bool atLeastOnePairHasSucceeded = false;

				// if there are permission granting transactions still pending, then we aren't done from the perspective of peer reflexive candidates
				// discovered from success responses to ordinary connectivity checks.
				if (_WaitingForPermissionRequestResponseHash.Count > 0)
				{
					return false;
				}

				lock (_Lock)
				{
					foreach (var cp in _OrdinaryCheckList)
					{
						// With an empty ordinary list allDone stays true, but no pair has
						// succeeded, so the result is false.
						allDone &= (cp.State == CandidatePairState.Succeeded || cp.State == CandidatePairState.Failed || cp.State == CandidatePairState.Closed);
						atLeastOnePairHasSucceeded |= (cp.State == CandidatePairState.Succeeded);
					}
				}

				return allDone && atLeastOnePairHasSucceeded;
			}
		}

		internal bool ProcessGotOriginalRelayPermission(CandidatePair pair)
		{
			bool ret = false;
			lock (_Lock)
			{
				if (pair.State == CandidatePairState.New)
				{
					ret = AddToOrdinaryCheckList(pair);
				}

				var key = pair.ToString();
				_WaitingForPermissionRequestResponseHash.Remove(key);
			}
			// release pair to GC
			pair.OnOriginalRelayPermissionsObtained = null;
			return ret;
		}

		public bool ConnectivityChecksCompletedAndNoneSucceeded
		{
			get
			{
				lock (_Lock)
				{
					foreach (var pair in _OrdinaryCheckList)
					{
						if (pair.State == CandidatePairState.InProgress || 
							pair.State == CandidatePairState.Succeeded ||
							pair.State == CandidatePairState.Waiting ||
							pair.State == CandidatePairState.New)
						{
							return false;
						}
					}
					return true;
				}
			}
		}

		public bool ConnectivityChecksNotCompleted
		{
			get
			{
				lock (_Lock)
				{
					foreach (var pair in _OrdinaryCheckList)
					{
						if (pair.State == CandidatePairState.InProgress || pair.State == CandidatePairState.Waiting || pair.State == CandidatePairState.New)
						{
							return true;
						}
					}
					return false;
				}
			}
		}

		public bool AtLeastOneCandidatePairSucceeded
		{
			get
			{
				lock (_Lock)
				{
					foreach (var pair in _OrdinaryCheckList)
					{
						if (pair.State == CandidatePairState.Succeeded)
						{
							return true;
						}
					}
					return false;
				}
			}
		}


		/// <summary>
		/// Add a pair to the list of pairs waiting to prove connectivity (triggered)
		/// </summary>
		/// <param name="pair"></param>
		public void AddToTriggeredCheckList(CandidatePair pair, bool existing)
		{
			if (existing)
			{
				if (pair.State == CandidatePairState.New)
				{
					// release pair to GC
					pair.OnOriginalRelayPermissionsObtained = null;
					// A known pair still New skips the permission wait and joins the ordinary
					// list, which sets it to Waiting. The checks below then treat it as Waiting.
					pair.AwaitingOriginalRelayPermissions = false;

					AddToOrdinaryCheckList(pair);

					lock (_Lock)
					{
						var key = pair.ToString();
						_WaitingForPermissionRequestResponseHash.Remove(key);
					}
				}
				if (pair.State == CandidatePairState.Waiting)
				{
					lock (_Lock)
					{
						//
						// Insert into _TriggeredCheckList List
						//
						if (!_TriggeredCheckList.Contains(pair))
						{
							_TriggeredCheckList.Add(pair);
						}
					}
				}
				else if (pair.State == CandidatePairState.InProgress)
				{
					// A running check is cancelled so the pair can be checked again at once from
					// the triggered list.
					pair.CancelConnectivityCheck();
					lock (_Lock)
					{
						//
						// Insert into _TriggeredCheckList List
						//
						if (!_TriggeredCheckList.Contains(pair))
						{
							_TriggeredCheckList.Add(pair);
						}
					}
					pair.State = CandidatePairState.Waiting;
				}
				else if (pair.State == CandidatePairState.Failed)
				{
					lock (_Lock)
					{
						//
						// Insert into _TriggeredCheckList List
						//
						if (!_TriggeredCheckList.Contains(pair))
						{
							_TriggeredCheckList.Add(pair);
						}
					}
					// A failed pair is given another chance by re-queuing it as Waiting.
					pair.State = CandidatePairState.Waiting;
				}
			}
			else if (pair.State != CandidatePairState.Succeeded)
			{
				// Only relayed local candidates need permission requests before checks can pass
				// through the relay.
				if (pair.Local.Type == CandidateType.Relayed)
				{
					pair.StartPermissionRequests();
				}
				lock (_Lock)
				{
					//
					// Insert into _TriggeredCheckList List
					//
					if (!_TriggeredCheckList.Contains(pair))
					{
						_TriggeredCheckList.Add(pair);
					}
				}

				pair.AwaitingOriginalRelayPermissions = false;
				// A new pair is queued in both lists, and AddToOrdinaryCheckList sets it to
				// Waiting.
				AddToOrdinaryCheckList(pair);
			}
		}

		/// <summary>
		/// Until a pair is explicitly added to either the TriggeredCheckList or
		/// OrdinaryCheckList it must be put in this list.  This list exists to
		/// ensure that we keep a single candidate pair active in the checklist
		/// when we receive dups from binding and permission transactions to help
		/// ensure that we don't end up performing the connectivity checks multiple
		/// times.
		/// </summary>
		/// <param name="candidatePair"></param>
		internal void AddToAwaitingOriginalRelayPermissionsList(CandidatePair candidatePair)
		{
			lock (_Lock)
			{
				var key = candidatePair.ToString();
				CandidatePair first = null;

				// check to see if we've already got a transaction taking
				// place for a pair with the same key.
				if (_WaitingForPermissionRequestResponseHash.TryGetValue(key, out first))
				{
					// if the one waiting for permission is the same
					// pair as the instance passed in, it is fine to
					// proceed. Otherwise make sure we stop it so
					// that it gets closed when it is released.
					if (candidatePair != first)
					{
						// A second instance with the same key is stopped and not stored, so each
						// key keeps one active pair and its checks run once.
						candidatePair.Stop();
					}
				}
				else // store and add the permissions request for the pair.
				{
					_WaitingForPermissionRequestResponseHash[key] = candidatePair;
					// Permission requests start only for the first instance seen with a given key.
					candidatePair.StartPermissionRequests();
				}
			}
		}

		public bool AddToOrdinaryCheckList(CandidatePair candidatePair)
		{
			if (candidatePair.Local.Type == CandidateType.ServerReflexive)
			{
				// Replaced before the key is built, so the pair is stored and matched under its
				// host base candidate, not the reflexive one.
				candidatePair.Local = ((LocalReflexiveCandidate)candidatePair.Local).LocalHostBaseCandidate;
			}
			bool inserted = false;
			int i;
			lock (_Lock)
			{
				CandidatePair existing = null;
				var key = candidatePair.ToString();
				if (_OrdinaryCheckListHash.TryGetValue(key, out existing))
				{
					if(existing != candidatePair) // we have a new instance with the same key
					{
						// A new instance replaces an existing one only when the old one is Closed or
						// Failed. The hash entry is overwritten below.
						if (existing.State != CandidatePairState.Closed && existing.State != CandidatePairState.Failed)
						{
							// we have a working pair, ignore this one and stop it from working...
							candidatePair.Stop();
							return false;
						}
						else // old one is failed or closed, so remove it, so that we can try again with the new one
						{
							_OrdinaryCheckList.Remove(existing);
						}
					}
				}
				for (i = 0; (i < _OrdinaryCheckList.Count && inserted == false); i++)
				{
					// higher priority = lower value
					if (_OrdinaryCheckList[i].Priority <= candidatePair.Priority)
					{
						if (!_OrdinaryCheckList.Contains(candidatePair))
						{
							_OrdinaryCheckList.Insert(i, candidatePair);
						}
						// Set even when the pair is already present, so it is neither moved nor
						// appended a second time.
						inserted = true;
					}
				}

				if (inserted == false)
				{
					if (!_OrdinaryCheckList.Contains(candidatePair))
					{
						_OrdinaryCheckList.Add(candidatePair);
					}
				}

				// Re-adding a pair that is already listed still resets it to Waiting.
				candidatePair.State = CandidatePairState.Waiting;
				_OrdinaryCheckListHash[key] = candidatePair;
			}
			return true;
		}

		internal Candidate FindMatchingLocalCandidate(string ipAddress, int port)
		{
			lock (_Lock)
			{
				foreach (var pair in _OrdinaryCheckList)
				{
					if (pair.Local.IPAddress == ipAddress && pair.Local.Port == port)
					{
						return pair.Local;
					}
				}
			}
			lock (_Lock)
			{
				foreach (var pair in _WaitingForPermissionRequestResponseHash.Values)
				{
					if (pair.Local.IPAddress == ipAddress && pair.Local.Port == port)
					{
						return pair.Local;
					}
				}
			}
			return null;
		}

		public CandidatePair FindMatchingCandidatePair(Candidate local, Candidate remote)
		{

			CandidatePair ret = null;

			lock (_Lock)
			{
				var key = CandidatePair.ToString(local, remote);
				// The ordinary list is searched first, so a pair that is both listed and awaiting
				// permission comes from there.
				if (_OrdinaryCheckListHash.TryGetValue(key, out ret) || _WaitingForPermissionRequestResponseHash.TryGetValue(key, out ret))
				{
					return ret;
				}
			}

			return ret;
		}

		public CandidatePair FindMatchingCandidatePair(CandidatePair cp)
		{
			return FindMatchingCandidatePair(cp.Local, cp.Remote);
		}

		public override string ToString()
		{
			var ret = new StringBuilder();
			lock (_Lock)
			{
				foreach (CandidatePair cp in _OrdinaryCheckList)
				{
					ret.Append(cp.ToString() + "\n");
				}

				foreach (CandidatePair cp in _WaitingForPermissionRequestResponseHash.Values)
				{
					ret.Append(cp.ToString() + "\n");
				}
			}
			// Removes the trailing separator. An empty list gives an empty string.
			return ret.ToString().TrimEnd('\n');
		}
	}
}
