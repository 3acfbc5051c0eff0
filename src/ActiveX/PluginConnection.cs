/*
 * Exposes a connection object to script through COM: Initialize turns integer handles of stream
 * wrappers into streams, builds the underlying Connection and subscribes to its events, and the
 * other methods forward to that connection. Values cross the boundary as JSON strings, as ints
 * standing for enum members, or as script objects used for callbacks and promises. Each event
 * handler reads a callback field stored by a matching SetOn method, so callbacks can be set before
 * or after Initialize and replaced at any time. Asynchronous operations take a script promise and
 * settle it from the result of the connection's own promise.
 */
using System;
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX
{
    /// <summary>
    /// Registered for COM under this ProgId, with its class id taken from PluginConstants.
    /// ClassInterfaceType.None exposes no class interface, so clients see only IPluginConnection,
    /// which is also the default interface.
    /// </summary>
    [ProgId("fm.liveswitch.Connection"), ClassInterface(ClassInterfaceType.None), Guid(PluginConstants.PluginConnection), ComVisible(true), ComDefaultInterface(typeof(IPluginConnection))]
    public class PluginConnection : PluginObject, IPluginConnection
    {
        /// <summary>
        /// Null until Initialize runs. Every getter, setter and operation below goes through
        /// Connection, so Initialize must be called before any of them.
        /// </summary>
        private Connection _connection;

        /// <summary>
        /// Gives other wrappers in the assembly read access to the underlying connection.
        /// </summary>
        internal Connection Connection { get { return _connection; } }

        /// <summary>
        /// Script callback objects, one per connection event. Each is stored untyped by its SetOn
        /// method and converted to a typed function only when its event fires. A null field means
        /// that event is not passed on to script.
        /// </summary>
        private object _onLocalDescriptionCallback;
        private object _onLocalCandidateCallback;
        private object _onGatheringStateChangeCallback;
        private object _onIceConnectionStateChangeCallback;
        private object _onRemoteDescriptionCallback;
        private object _onRemoteCandidateCallback;
        private object _onStateChangeCallback;
        private object _onExternalIdChangeCallback;
        private object _onSignallingStateChangeCallback;

        public void Initialize(object streamHandles)
        {
            // Script passes an array of integer handles, and each one is resolved to a
            // PluginStream wrapper and then its Stream, in the same order. For example, handles
            // [3, 7] give two streams with handle 3's stream first. An empty array gives a
            // connection with no streams.
            int[] handles = Helpers.CastJavascriptArray<int>(streamHandles);
            Stream[] streams = new Stream[handles.Length];
            for (int i = 0; i < handles.Length; i++)
            {
                streams[i] = Helpers.CastHandle<PluginStream>(handles[i]).Stream;
            }

            Log.Info("Connection instantiated.");

            // Each handler below follows the same pattern: read its callback field, convert the
            // event data to JSON or an int, and invoke the script function. Any exception is
            // logged and not rethrown, so a failing script callback does not escape the handler.
            _connection = new Connection(new object(), streams);
            _connection.OnLocalDescription += (connection, localDescription) =>
            {
                try
                {
                    if (_onLocalDescriptionCallback != null)
                    {
                        // Session descriptions reach script as JSON strings, the same form that
                        // SetLocalDescription and SetRemoteDescription parse back.
                        Helpers.CastJavascriptFunction<string>(_onLocalDescriptionCallback).Invoke(SessionDescription.ToJson(localDescription));
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Could not raise Connection.OnLocalDescription.", e);
                }
            };
            _connection.OnLocalCandidate += (connection, localCandidate) =>
            {
                try
                {
                    if (_onLocalCandidateCallback != null)
                    {
                        // Each local candidate is sent as JSON, in the form that
                        // Candidate.FromJson reads in AddRemoteCandidate.
                        Helpers.CastJavascriptFunction<string>(_onLocalCandidateCallback).Invoke(Candidate.ToJson(localCandidate));
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Could not raise Connection.OnLocalCandidate.", e);
                }
            };
            _connection.OnGatheringStateChange += (connection) =>
            {
                try
                {
                    if (_onGatheringStateChangeCallback != null)
                    {
                        // The state enum is passed as its underlying int, and script must map the
                        // number back to a state.
                        Helpers.CastJavascriptFunction<int>(_onGatheringStateChangeCallback).Invoke((int)connection.GatheringState);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Could not raise Connection.OnGatheringStateChange.", e);
                }
            };
            _connection.OnIceConnectionStateChange += (connection) =>
            {
                try
                {
                    if (_onIceConnectionStateChangeCallback != null)
                    {
                        Helpers.CastJavascriptFunction<int>(_onIceConnectionStateChangeCallback).Invoke((int)connection.IceConnectionState);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Could not raise Connection.OnIceConnectionStateChange.", e);
                }
            };
            _connection.OnRemoteDescription += (connection, remoteDescription) =>
            {
                try
                {
                    if (_onRemoteDescriptionCallback != null)
                    {
                        Helpers.CastJavascriptFunction<string>(_onRemoteDescriptionCallback).Invoke(SessionDescription.ToJson(remoteDescription));
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Could not raise Connection.OnRemoteDescription.", e);
                }
            };
            _connection.OnRemoteCandidate += (connection, remoteCandidate) =>
            {
                try
                {
                    if (_onRemoteCandidateCallback != null)
                    {
                        Helpers.CastJavascriptFunction<string>(_onRemoteCandidateCallback).Invoke(Candidate.ToJson(remoteCandidate));
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Could not raise Connection.OnRemoteCandidate.", e);
                }
            };
            // Unlike the other events, this one receives the old and new ids instead of the
            // connection, and both go to script as two string arguments.
            _connection.OnExternalIdChange += (oldExternalId, newExternalId) =>
            {
                try
                {
                    if (_onExternalIdChangeCallback != null)
                    {
                        Helpers.CastJavascriptFunction<string, string>(_onExternalIdChangeCallback).Invoke(oldExternalId, newExternalId);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Could not raise Connection.OnExternalIdChange.", e);
                }
            };
            _connection.OnStateChange += (connection) =>
            {
                try
                {
                    if (_onStateChangeCallback != null)
                    {
                        Helpers.CastJavascriptFunction<int>(_onStateChangeCallback).Invoke((int)connection.State);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Could not raise Connection.OnStateChange.", e);
                }
            };
            _connection.OnSignallingStateChange += (connection) =>
            {
                try
                {
                    if (_onSignallingStateChangeCallback != null)
                    {
                        Helpers.CastJavascriptFunction<int>(_onSignallingStateChangeCallback).Invoke((int)connection.SignallingState);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Could not raise Connection.OnSignallingStateChange.", e);
                }
            };
        }

        public string GetId()
        {
            return Connection.Id;
        }

        public string GetCanonicalName()
        {
            return Connection.CanonicalName;
        }

        public string GetExternalId()
        {
            return Connection.ExternalId;
        }

        public void SetExternalId(string externalId)
        {
            Connection.ExternalId = externalId;
        }

        public string GetTieBreaker()
        {
            return Connection.TieBreaker;
        }

        public void SetTieBreaker(string tieBreaker)
        {
            Connection.TieBreaker = tieBreaker;
        }

        public int GetTimeout()
        {
            return Connection.Timeout;
        }

        public void SetTimeout(int timeout)
        {
            Connection.Timeout = timeout;
        }

        public int GetDeadStreamTimeout()
        {
            return Connection.DeadStreamTimeout;
        }

        public void SetDeadStreamTimeout(int deadStreamTimeout)
        {
            Connection.DeadStreamTimeout = deadStreamTimeout;
        }

        public int GetIceGatherPolicy()
        {
            return (int)Connection.IceGatherPolicy;
        }

        public void SetIceGatherPolicy(int iceGatherPolicy)
        {
            // The int is cast straight to the enum. C# enum casts do not check range, so a number
            // with no named member is stored unchanged. The same holds for the trickle ICE and
            // bundle policy setters.
            Connection.IceGatherPolicy = (IceGatherPolicy)iceGatherPolicy;
        }

        public int GetTrickleIcePolicy()
        {
            return (int)Connection.TrickleIcePolicy;
        }

        public void SetTrickleIcePolicy(int trickleIcePolicy)
        {
            Connection.TrickleIcePolicy = (TrickleIcePolicy)trickleIcePolicy;
        }

        public string GetError()
        {
            // Error is serialized to JSON when read and parsed from JSON when written, so script
            // handles it only as a string.
            return Error.ToJson(Connection.Error);
        }

        public void SetError(string errorJson)
        {
            Connection.Error = Error.FromJson(errorJson);
        }
        
        public void GetStats(object javascriptPromise)
        {
            // The script promise is converted once and then settled from the connection's promise:
            // it resolves with the stats as JSON or is rejected with the exception object. The
            // method returns nothing, so the result reaches script only through the promise.
            var promise = Helpers.CastJavascriptPromise<string>(javascriptPromise);

            Connection.GetStats().Then
            (
                stats => promise.Resolve(stats.ToJson()),
                e => promise.Reject(e)
            );
        }

        public void CreateOffer(object javascriptPromise)
        {
            var promise = Helpers.CastJavascriptPromise<string>(javascriptPromise);

            // Uses the same promise bridge as GetStats. The offer is resolved as JSON and is not
            // applied to the connection here.
            Connection.CreateOffer().Then
            (
                offer => promise.Resolve(offer.ToJson()),
                e => promise.Reject(e)
            );
        }

        public bool GetLegacyTimeout()
        {
            return Connection.LegacyTimeout;
        }

        public void SetLegacyTimeout(bool value)
        {
            Connection.LegacyTimeout = value;
        }

        public void CreateAnswer(object javascriptPromise)
        {
            var promise = Helpers.CastJavascriptPromise<string>(javascriptPromise);

            Connection.CreateAnswer().Then
            (
                answer => promise.Resolve(answer.ToJson()),
                e => promise.Reject(e)
            );
        }

        public void AddRemoteCandidate(string candidateJson, object javascriptPromise)
        {
            // The candidate is parsed before the promise is converted. If parsing throws, the
            // exception goes straight to the caller and the promise is never settled.
            Candidate candidate = Candidate.FromJson(candidateJson);
            var promise = Helpers.CastJavascriptPromise<string>(javascriptPromise);

            Connection.AddRemoteCandidate(candidate).Then
            (
                remoteCandidate => promise.Resolve(remoteCandidate.ToJson()),
                e => promise.Reject(e)
            );
        }

        public string GetIceServers()
        {
            // IceServers is exchanged as a JSON array string, while GetIceServer and SetIceServer
            // use a single JSON object.
            return IceServer.ToJsonArray(Connection.IceServers);
        }

        public void SetIceServers(string iceServers)
        {
            Connection.IceServers = IceServer.FromJsonArray(iceServers);
        }

        public string GetIceServer()
        {
            return IceServer.ToJson(Connection.IceServer);
        }

        public void SetBundlePolicy(int policy)
        {
            Connection.BundlePolicy = (BundlePolicy)policy;
        }

        public int GetBundlePolicy()
        {
            return (int)Connection.BundlePolicy;
        }

        public void SetIceServer(string server)
        {
            IceServer iceServer = IceServer.FromJson(server);
            Connection.IceServer = iceServer;
        }

        public void AddIceServer(string iceServer)
        {
            // The add and remove variants parse their JSON and forward it to the connection's own
            // list operations, and Connection decides which server matches for removal.
            Connection.AddIceServer(IceServer.FromJson(iceServer));
        }

        public void RemoveIceServer(string iceServer)
        {
            Connection.RemoveIceServer(IceServer.FromJson(iceServer));
        }

        public void AddIceServers(string iceServers)
        {
            Connection.AddIceServers(IceServer.FromJsonArray(iceServers));
        }

        public void RemoveIceServers(string iceServers)
        {
            Connection.RemoveIceServers(IceServer.FromJsonArray(iceServers));
        }

        public string GetLocalDescription()
        {
            return SessionDescription.ToJson(Connection.LocalDescription);
        }

        public void SetLocalDescription(string sessionDescriptionJson, object javascriptPromise)
        {
            // Here the promise is converted before the description is parsed, the reverse of
            // AddRemoteCandidate. Either way, a parse failure throws to the caller without
            // settling the promise.
            var promise = Helpers.CastJavascriptPromise<string>(javascriptPromise);
            SessionDescription sessionDescription = SessionDescription.FromJson(sessionDescriptionJson);

            Connection.SetLocalDescription(sessionDescription).Then
            (
                sd => promise.Resolve(sd.ToJson()),
                e => promise.Reject(e)
            );
        }

        public string GetRemoteDescription()
        {
            return SessionDescription.ToJson(Connection.RemoteDescription);
        }

        public void SetRemoteDescription(string sessionDescriptionJson, object javascriptPromise)
        {
            var promise = Helpers.CastJavascriptPromise<string>(javascriptPromise);
            SessionDescription sessionDescription = SessionDescription.FromJson(sessionDescriptionJson);

            Connection.SetRemoteDescription(sessionDescription).Then
            (
                sd => promise.Resolve(sd.ToJson()),
                e => promise.Reject(e)
            );
        }

        public void SetOnLocalDescription(object callback)
        {
            // Passing null clears the callback, because every handler checks for null before
            // invoking.
            _onLocalDescriptionCallback = callback;
        }

        public void SetOnLocalCandidate(object callback)
        {
            _onLocalCandidateCallback = callback;
        }

        public void SetOnGatheringStateChange(object callback)
        {
            _onGatheringStateChangeCallback = callback;
        }

        public void SetOnIceConnectionStateChange(object callback)
        {
            _onIceConnectionStateChangeCallback = callback;
        }

        public void SetOnRemoteDescription(object callback)
        {
            _onRemoteDescriptionCallback = callback;
        }

        public void SetOnRemoteCandidate(object callback)
        {
            _onRemoteCandidateCallback = callback;
        }

        public void SetOnStateChange(object callback)
        {
            _onStateChangeCallback = callback;
        }

        public void SetOnExternalIdChange(object callback)
        {
            _onExternalIdChangeCallback = callback;
        }

        public void SetOnSignallingStateChange(object callback)
        {
            _onSignallingStateChangeCallback = callback;
        }

        public bool Close()
        {
            // Returns the connection's own result unchanged. The callback fields are not cleared
            // here.
            return Connection.Close();
        }
    }
}
