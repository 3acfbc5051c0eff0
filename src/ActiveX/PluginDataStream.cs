/*
 * Wraps a data stream for script and builds it from data channel wrappers that were created
 * earlier and are identified by integer handles. Direction flags are exposed as getters, with
 * setters only for the local side, and the remote direction crosses as an int. Two stream events
 * reach script through callbacks stored by SetOnDirectionChange and SetOnStateChange. The Stream
 * override lets PluginConnection include this stream when it resolves stream handles.
 */
using System;
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX
{
    [ProgId("fm.liveswitch.DataStream"), ClassInterface(ClassInterfaceType.None), Guid(PluginConstants.PluginDataStream), ComVisible(true), ComDefaultInterface(typeof(IPluginDataStream))]
    public class PluginDataStream : PluginStream, IPluginDataStream
    {
        /// <summary>
        /// Null until Initialize runs, and every getter and setter here reads it directly.
        /// </summary>
        private DataStream _stream;

        public bool GetLocalReceive()
        {
            return _stream.LocalReceive;
        }

        public void SetLocalReceive(bool value)
        {
            _stream.LocalReceive = value;
        }

        public bool GetLocalSend()
        {
            return _stream.LocalSend;
        }

        public void SetLocalSend(bool value)
        {
            _stream.LocalSend = value;
        }

        public bool GetRemoteReceive()
        {
            return _stream.RemoteReceive;
        }

        public bool GetRemoteSend()
        {
            return _stream.RemoteSend;
        }

        public int GetRemoteDirection()
        {
            return (int)_stream.RemoteDirection;
        }
        private object _onDirectionChangeCallback;
        private object _onStateChangeCallback;

        /// <summary>
        /// PluginConnection.Initialize reads this override through CastHandle&lt;PluginStream&gt;,
        /// so the connection gets the DataStream built here.
        /// </summary>
        public override Stream Stream { get { return _stream; } }

        public void Initialize(object dataChannelHandles)
        {
            // Each handle must refer to a PluginDataChannel that has already been initialized,
            // because its Channel is taken as is. Handle order becomes channel order.
            int[] handles = Helpers.CastJavascriptArray<int>(dataChannelHandles);
            DataChannel[] dataChannels = new DataChannel[handles.Length];
            for (int i = 0; i < handles.Length; i++)
            {
                dataChannels[i] = Helpers.CastHandle<PluginDataChannel>(handles[i]).Channel;
            }

            _stream = new DataStream(dataChannels);
            _stream.OnDirectionChange += () =>
            {
                try
                {
                    if (_onDirectionChangeCallback != null)
                    {
                       // The direction event carries no argument, so script must call the getters
                       // to learn the new direction.
                       Helpers.CastJavascriptFunction(_onDirectionChangeCallback).Invoke();
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Could not raise DataStream.OnDirectionChange.", e);
                }
            };
            _stream.OnStateChange += () =>
            {
                try
                {
                    if (_onStateChangeCallback != null)
                    {
                        Helpers.CastJavascriptFunction<int>(_onStateChangeCallback).Invoke((int)_stream.State);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Could not raise DataStream.OnStateChange.", e);
                }
            };
        }

        public void SetOnDirectionChange(object callback)
        {
            _onDirectionChangeCallback = callback;
        }

        public void SetOnStateChange(object callback)
        {
            _onStateChangeCallback = callback;
        }

        public string GetInfo()
        {
            // Info and TransportInfo are serialized to JSON strings for script.
            return DataStreamInfo.ToJson(_stream.Info);
        }
        
        public string GetTransportInfo()
        {
            return TransportInfo.ToJson(_stream.TransportInfo);
        }
    }
}
