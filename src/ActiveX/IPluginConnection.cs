/*
 * Exposes a peer connection to script by name through IDispatch. Script builds it from stream
 * handles and drives the offer and the answer through methods that take a promise object and
 * resolve later. It learns of candidates and state changes through callback setters. Descriptions,
 * candidates and ICE server lists cross as strings, several of them JSON.
 */
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX {

    /// <summary>
    /// What a web page's script calls on PluginConnection.
    /// </summary>
    [ComVisible(true), Guid(PluginConstants.IPluginConnection), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPluginConnection {
        int GetHandle();
        /// <summary>
        /// A script array object of stream handles, such as the host's JsArray.Of of the audio,
        /// video and data handles.
        /// </summary>
        void Initialize(object streamHandles);
        string GetId();
        string GetCanonicalName();
        string GetExternalId();
        void SetExternalId(string externalId);
        string GetTieBreaker();
        void SetTieBreaker(string tieBreaker);
        int GetTimeout();
        void SetTimeout(int timeout);
        int GetDeadStreamTimeout();
        void SetDeadStreamTimeout(int deadStreamTimeout);
        int GetIceGatherPolicy();
        void SetIceGatherPolicy(int iceGatherPolicy);
        int GetTrickleIcePolicy();
        void SetTrickleIcePolicy(int trickleIcePolicy);
        string GetError();
        void SetError(string errorJson);
        void GetStats(object javascriptPromise);
        /// <summary>
        /// Resolves with the description string, which the host passes unchanged to
        /// SetLocalDescription and to the other side's SetRemoteDescription.
        /// </summary>
        void CreateOffer(object javascriptPromise);
        bool GetLegacyTimeout();
        void SetLegacyTimeout(bool value);
        void CreateAnswer(object javascriptPromise);
        /// <summary>
        /// The host feeds it the string that each OnLocalCandidate callback receives as its first
        /// argument.
        /// </summary>
        void AddRemoteCandidate(string candidateJson, object javascriptPromise);
        string GetIceServers();
        void SetIceServers(string iceServers);
        string GetIceServer();
        void SetBundlePolicy(int policy);
        int GetBundlePolicy();
        void SetIceServer(string server);
        void AddIceServer(string iceServer);
        void RemoveIceServer(string iceServer);
        void AddIceServers(string iceServers);
        void RemoveIceServers(string iceServers);
        string GetLocalDescription();
        void SetLocalDescription(string sessionDescriptionJson, object javascriptPromise);
        string GetRemoteDescription();
        void SetRemoteDescription(string sessionDescriptionJson, object javascriptPromise);
        void SetOnLocalDescription(object callback);
        void SetOnLocalCandidate(object callback);
        void SetOnGatheringStateChange(object callback);
        void SetOnIceConnectionStateChange(object callback);
        void SetOnRemoteDescription(object callback);
        void SetOnRemoteCandidate(object callback);
        /// <summary>
        /// The callback's first argument is an int that the host casts to ConnectionState.
        /// </summary>
        void SetOnStateChange(object callback);
        void SetOnExternalIdChange(object callback);
        void SetOnSignallingStateChange(object callback);
        bool Close();
    }
}
