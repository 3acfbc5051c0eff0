/*
 * Exposes an audio stream to script as a late-bound dispatch interface, so script finds each
 * member by name and renaming one breaks the pages that call it. Values cross as ints, bools,
 * strings, string arrays or plain objects; structured values such as DTMF tones, encodings and
 * bitrate messages travel as JSON strings. A stream joins media through Initialize with two
 * integer handles, and in the host example its own GetHandle value goes into a connection's
 * Initialize.
 */
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX {

    /// <summary>
    /// What a web page's script calls on PluginAudioStream.
    /// </summary>
    [ComVisible(true), Guid(PluginConstants.IPluginAudioStream), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPluginAudioStream {
        /// <summary>
        /// The integer other plug-in objects take in place of this object, as in the host's JsArray
        /// of stream handles.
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
        /// Takes the GetHandle values of a local and a remote media object, which the host
        /// initializes first.
        /// </summary>
        void Initialize(int localMediaHandle, int remoteMediaHandle);
        /// <summary>
        /// Each callback is a plain script function object, which the host supplies as a JsFunction
        /// invoked through its default member.
        /// </summary>
        void SetOnDirectionChange(object callback);
        void SetOnStateChange(object callback);
        void SetOnReceiveDtmfTone(object callback);
        void SetOnReceiveDtmfToneChange(object callback);
        void SetOnSendDtmfTone(object callback);
        void SetOnSendDtmfToneChange(object callback);
        bool InsertDtmfTone(string dtmfToneJson);
        bool InsertDtmfTones(string dtmfTonesJson);
        /// <summary>
        /// Codecs are named by string here and in GetCodecDisabled and SetCodecDisabled.
        /// </summary>
        string[] GetPreferredCodecs();
        void SetPreferredCodecs(string[] names);
        bool GetCodecDisabled(string name);
        void SetCodecDisabled(string name, bool disabled);
        bool GetOpusDisabled();
        bool GetG722Disabled();
        bool GetPcmuDisabled();
        bool GetPcmaDisabled();
        void SetOpusDisabled(bool value);
        void SetG722Disabled(bool value);
        void SetPcmuDisabled(bool value);
        void SetPcmaDisabled(bool value);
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
        void SetOnDiscardBitrateRequest(object callback);
        void SetOnDiscardBitrateNotification(object callback);
        /// <summary>
        /// Both Raise methods take JSON and report their outcome as a bool.
        /// </summary>
        bool RaiseBitrateRequest(string bitrateRequestJson);
        bool RaiseBitrateNotification(string bitrateNotificationJson);
        bool GetRemoteMuted();
        void SetRemoteMuted(bool value);
    }
}
