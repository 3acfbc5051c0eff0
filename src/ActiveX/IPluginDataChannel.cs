/*
 * Exposes a data channel to script: Initialize creates it, its handle goes to a data stream, text
 * is sent with a promise, and data arrives through the OnReceive callback.
 */
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX {

    /// <summary>
    /// What a web page's script calls on PluginDataChannel.
    /// </summary>
    [ComVisible(true), Guid(PluginConstants.IPluginDataChannel), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPluginDataChannel {
        int GetHandle();
        void Initialize(string label, bool ordered, string subprotocol);
        string GetLabel();
        bool GetOrdered();
        string GetSubprotocol();
        string GetId();
        /// <summary>
        /// In the host the callback gets two arguments: the received data and a value it prints as
        /// the connection.
        /// </summary>
        void SetOnReceive(object callback);
        void SetOnStateChange(object callback);
        void PrepareAndSendString(string data, object promise);
        void PrepareAndSendBytes(string data, object promise);
        string GetInfo();
    }
}
