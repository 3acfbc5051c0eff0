/*
 * Exposes a data stream to script; unlike the audio and video streams it is built from data
 * channel handles rather than media handles, and it shares their direction, id, tag and info
 * members.
 */
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX {

    /// <summary>
    /// What a web page's script calls on PluginDataStream.
    /// </summary>
    [ComVisible(true), Guid(PluginConstants.IPluginDataStream), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPluginDataStream {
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
        /// <summary>
        /// A script array object of channel handles, such as the host's JsArray.Of with a single
        /// handle.
        /// </summary>
        void Initialize(object dataChannelHandles);
        void SetOnDirectionChange(object callback);
        void SetOnStateChange(object callback);
        string GetInfo();
        string GetTransportInfo();
    }
}
