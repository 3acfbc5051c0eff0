/*
 * Wraps a data channel for script. Initialize creates the channel from a label, an ordering flag
 * and a subprotocol, then routes received messages and state changes to callbacks stored by
 * SetOnReceive and SetOnStateChange. Outgoing text is passed through as is, while outgoing binary
 * arrives as base64 and is decoded into a buffer before sending. PluginDataStream reads Channel
 * when it resolves handles, so Initialize must have run for every channel handed to a stream.
 */
using System;
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX
{
    [ProgId("fm.liveswitch.DataChannel"), ClassInterface(ClassInterfaceType.None), Guid(PluginConstants.PluginDataChannel), ComVisible(true), ComDefaultInterface(typeof(IPluginDataChannel))]
    public class PluginDataChannel : PluginObject, IPluginDataChannel
    {
        /// <summary>
        /// Null until Initialize runs, and Channel and every getter depend on it.
        /// </summary>
        private DataChannel _channel;

        public DataChannel Channel { get { return _channel; } }

        private object _onReceive;
        private object _onStateChangeCallback;
        public void Initialize(string label, bool ordered, string subprotocol)
        {
            _channel = new DataChannel(label, ordered, subprotocol);
            _channel.OnReceive = (e) =>
            {
                // The callback is read once into a local, and then the message is sorted as text
                // or bytes. A null or empty DataString is treated as binary: the bytes are
                // base64-encoded and the third argument is true. Text is passed as is with false.
                var cb = _onReceive;
                if (cb != null)
                {
                    try
                    {
                        // The second script argument is the remote connection id taken from the
                        // underlying message.
                        string senderUserId = e.DataMessage.RemoteConnectionId;
                        if (string.IsNullOrEmpty(e.DataString))
                        {
                            string dataBytesString = Base64.EncodeBuffer(e.DataBytes);
                            Helpers.CastJavascriptFunction<string, string, bool>(cb).Invoke(dataBytesString, senderUserId, true);
                        }
                        else
                        {
                            Helpers.CastJavascriptFunction<string, string, bool>(cb).Invoke(e.DataString, senderUserId, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Could not raise DataChannel.OnReceive.", ex);
                    }
                }
            };
            _channel.OnStateChange += (channel) =>
           {
               try
               {
                   var cb = _onStateChangeCallback;
                   if (cb != null)
                   {
                       Helpers.CastJavascriptFunction<int>(cb).Invoke((int)_channel.State);
                   }
               }
               catch (Exception e)
               {
                   Log.Error("Could not raise DataChannel.OnStateChange.", e);
               }
           };
        }

        public string GetLabel()
        {
            return Channel.Label;
        }

        public bool GetOrdered()
        {
            return Channel.Ordered;
        }

        public string GetSubprotocol()
        {
            return Channel.Subprotocol;
        }

        public string GetId()
        {
            return Channel.Id;
        }

        public void SetOnReceive(object callback)
        {
            _onReceive = callback;
        }

        public void SetOnStateChange(object callback)
        {
            _onStateChangeCallback = callback;
        }

        public void PrepareAndSendString(string data, object promise)
        {
            // The message is sent only when a promise is supplied. The converted promise is passed
            // to the channel together with the data.
            if (promise != null)
            {
                Promise<object> _promise = Helpers.CastJavascriptPromise<object>(promise);
                Channel.PrepareAndSendMessage(data, _promise);
            }
        }

        public void PrepareAndSendBytes(string data, object promise)
        {
            // Decoding happens before the promise check, so any decoding failure occurs even when
            // no promise is given.
            byte[] bytes = Base64.Decode(data);
            if (promise != null)
            {
                Promise<object> _promise = Helpers.CastJavascriptPromise<object>(promise);
                Channel.PrepareAndSendMessage(DataBuffer.Wrap(bytes), _promise);
            }
        }

        public string GetInfo()
        {
            return _channel.Info.ToJson();
        }
    }
}
