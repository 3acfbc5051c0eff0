/*
 * Exposes a video stream to script by name through IDispatch, shaped like the audio stream: two
 * integer handles join it to media, plain getters and setters configure it, and callback setters
 * report its events. It differs in its codec switches and in the key frame request and discard
 * callback.
 */
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX {

    /// <summary>
    /// What a web page's script calls on PluginVideoStream.
    /// </summary>
    [ComVisible(true), Guid(PluginConstants.IPluginVideoStream), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPluginVideoStream {
        /// <summary>
        /// In the host this goes into a connection's Initialize alongside the audio and data stream
        /// handles.
        /// </summary>
        int GetHandle();
        int GetDirection();
        string GetId();
        string GetExternalId();
        void SetExternalId(string externalId);
        string GetMediaDescriptionId();
        string GetLabel();
        int GetLocalDirection();
        void SetLocalDirection(int direction);
        string GetTag();
        void SetTag(string tag);
        int GetStreamType();
        string ChangeDirection(int newDirection);
        bool GetLocalReceive();
        void SetLocalReceive(bool value);
        bool GetLocalSend();
        void SetLocalSend(bool value);
        bool GetRemoteReceive();
        bool GetRemoteSend();
        int GetRemoteDirection();
        int GetLocalBandwidth();
        void SetLocalBandwidth(int bandwidth);
        int GetRemoteBandwidth();
        int GetMaxSendBitrate();
        void SetMaxSendBitrate(int bitrate);
        int GetMaxReceiveBitrate();
        void SetMaxReceiveBitrate(int bitrate);
        bool GetInputMuted();
        void SetInputMuted(bool muted);
        bool GetOutputMuted();
        void SetOutputMuted(bool muted);
        /// <summary>
        /// GetHandle values of local and remote media, as for the audio stream.
        /// </summary>
        void Initialize(int localMediaHandle, int remoteMediaHandle);
        void SetOnDirectionChange(object callback);
        void SetOnStateChange(object callback);
        string[] GetPreferredCodecs();
        void SetPreferredCodecs(string[] names);
        bool GetCodecDisabled(string name);
        void SetCodecDisabled(string name, bool disabled);
        bool GetVp8Disabled();
        bool GetVp9Disabled();
        bool GetH264Disabled();
        bool GetH265Disabled();
        void SetVp8Disabled(bool value);
        void SetVp9Disabled(bool value);
        void SetH264Disabled(bool value);
        void SetH265Disabled(bool value);
        string GetRemoteEncoding();
        void SetRemoteEncoding(string remoteEncodingJson);
        int GetSimulcastMode();
        void SetSimulcastMode(int simulcastMode);
        string GetInfo();
        string GetTransportInfo();
        string GetControlTransportInfo();
        string GetLocalCanonicalName();
        string GetRemoteCanonicalName();
        void SetOnLocalEncodingDisabled(object callback);
        void SetOnLocalEncodingEnabled(object callback);
        void SetOnDiscardKeyFrameRequest(object callback);
        void SetOnDiscardBitrateRequest(object callback);
        void SetOnDiscardBitrateNotification(object callback);
        /// <summary>
        /// Takes the synchronization sources as an array of longs and, unlike the bitrate raises
        /// below, returns nothing.
        /// </summary>
        void RaiseKeyFrameRequest(long[] synchronizationSources);
        /// <summary>
        /// JSON in, bool out, as on the audio stream.
        /// </summary>
        bool RaiseBitrateRequest(string bitrateRequestJson);
        bool RaiseBitrateNotification(string bitrateNotificationJson);
        bool GetRemoteMuted();
        void SetRemoteMuted(bool value);
    }
}
