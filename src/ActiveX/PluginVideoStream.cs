/*
 * COM-registered wrapper exposing a video stream to script. Initialize turns two integer media
 * handles into video tracks, creates the VideoStream from them and subscribes once to each stream
 * event. Every handler reads its callback field when it is raised, so the SetOn methods only store
 * a callback and may be called before or after Initialize. Enums cross to script as integers and
 * synchronization sources as long arrays. Encodings, bitrate messages and info objects cross as
 * JSON strings, and incoming JSON is parsed with the matching FromJson before it reaches the
 * stream.
 */
using System;
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX
{
    [Guid(PluginConstants.PluginVideoStream)]
    [ProgId("fm.liveswitch.VideoView")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IPluginVideoStream))]
    public class PluginVideoStream : PluginMediaStream, IPluginVideoStream
    {
        /// <summary>
        /// Created by Initialize; every accessor other than the callback setters dereferences it,
        /// so Initialize must run first.
        /// </summary>
        private VideoStream _stream;
        /// <summary>
        /// Script callbacks, null when unset, each read once per event by the handler subscribed in
        /// Initialize.
        /// </summary>
        private object _onDirectionChangeCallback;
        private object _onStateChangeCallback;
        private object _onLocalEncodingDisabledCallback;
        private object _onLocalEncodingEnabledCallback;
        private object _onDiscardKeyFrameRequestCallback;
        private object _onDiscardBitrateRequestCallback;
        private object _onDiscardBitrateNotificationCallback;

        /// <summary>
        /// LocalSend and LocalReceive are writable here, while the remote send and receive flags
        /// and the remote direction are only readable.
        /// </summary>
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

        /// <summary>
        /// Returns the VideoStream through the base type so PluginStream's shared accessors operate
        /// on it.
        /// </summary>
        public override VALMEBEX.LiveSwitch.Stream Stream
        {
            get
            {
                return _stream;
            }
        }

        /// <summary>
        /// Local bandwidth can be set, but remote bandwidth is read-only; both are plain integers
        /// passed straight through.
        /// </summary>
        public int GetLocalBandwidth()
        {
            return _stream.LocalBandwidth;
        }
        public void SetLocalBandwidth(int bandwidth)
        {
            _stream.LocalBandwidth = bandwidth;
        }

        public int GetRemoteBandwidth()
        {
            return _stream.RemoteBandwidth;
        }

        public int GetMaxSendBitrate()
        {
            return _stream.MaxSendBitrate;
        }
        public void SetMaxSendBitrate(int bitrate)
        {
            _stream.MaxSendBitrate = bitrate;
        }

        public int GetMaxReceiveBitrate()
        {
            return _stream.MaxReceiveBitrate;
        }
        public void SetMaxReceiveBitrate(int bitrate)
        {
            _stream.MaxReceiveBitrate = bitrate;
        }

        public bool GetInputMuted()
        {
            return _stream.InputMuted;
        }
        public void SetInputMuted(bool muted)
        {
            _stream.InputMuted = muted;
        }

        public bool GetOutputMuted()
        {
            return _stream.OutputMuted;
        }
        public void SetOutputMuted(bool muted)
        {
            _stream.OutputMuted = muted;
        }

        /// <summary>
        /// Each handle is the integer from GetHandle on a PluginLocalMedia or PluginRemoteMedia,
        /// and zero means that side is absent. An absent side passes null in its place, so (h, 0)
        /// builds the stream with a local video track and a null remote track.
        /// </summary>
        public override void Initialize(int localMediaHandle, int remoteMediaHandle)
        {
            VideoTrack localVideoTrack = null;
            if (localMediaHandle != 0)
            {
                // Helpers.CastHandle turns the integer back into the plugin object, and its
                // VideoTrack property supplies the track.
                localVideoTrack = Helpers.CastHandle<PluginLocalMedia>(localMediaHandle).VideoTrack;
            }

            VideoTrack remoteVideoTrack = null;
            if (remoteMediaHandle != 0)
            {
                remoteVideoTrack = Helpers.CastHandle<PluginRemoteMedia>(remoteMediaHandle).VideoTrack;
            }

            _stream = new VideoStream(localVideoTrack, remoteVideoTrack);

            // Each handler below follows the same shape: it reads the callback field into a local
            // and calls it only when non-null. Any exception is logged instead of rethrown, so
            // script errors do not escape into the stream's event dispatch.
            _stream.OnDirectionChange += () =>
            {
                try
                {
                    object onDirectionChangeCallback = _onDirectionChangeCallback;
                    if (onDirectionChangeCallback != null)
                    {
                        Helpers.CastJavascriptFunction(onDirectionChangeCallback)();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Could not raise VideoStream.OnDirectionChange.", ex);
                }
            };

            _stream.OnStateChange += () =>
            {
                try
                {
                    object onStateChangeCallback = _onStateChangeCallback;
                    if (onStateChangeCallback != null)
                    {
                        // State is read from the stream at the moment the event fires and passed
                        // as its integer value.
                        Helpers.CastJavascriptFunction<int>(onStateChangeCallback)((int)_stream.State);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Could not raise VideoStream.OnStateChange.", ex);
                }
            };

            _stream.OnLocalEncodingDisabled += (encoding) =>
            {
                try
                {
                    object onLocalEncodingDisabledCallback = _onLocalEncodingDisabledCallback;
                    if (onLocalEncodingDisabledCallback != null)
                    {
                        // The encoding is serialised with EncodingInfo.ToJson so script receives a
                        // string.
                        Helpers.CastJavascriptFunction<string>(onLocalEncodingDisabledCallback)(VALMEBEX.LiveSwitch.EncodingInfo.ToJson(encoding));
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Could not raise VideoStream.OnLocalEncodingDisabled.", ex);
                }
            };

            _stream.OnLocalEncodingEnabled += (encoding) =>
            {
                try
                {
                    object onLocalEncodingEnabledCallback = _onLocalEncodingEnabledCallback;
                    if (onLocalEncodingEnabledCallback != null)
                    {
                        Helpers.CastJavascriptFunction<string>(onLocalEncodingEnabledCallback)(VALMEBEX.LiveSwitch.EncodingInfo.ToJson(encoding));
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Could not raise VideoStream.OnLocalEncodingEnabled.", ex);
                }
            };

            _stream.OnDiscardKeyFrameRequest += (synchronizationSources) =>
            {
                try
                {
                    object onDiscardKeyFrameRequestCallback = _onDiscardKeyFrameRequestCallback;
                    if (onDiscardKeyFrameRequestCallback != null)
                    {
                        // The synchronization source identifiers are passed through unchanged as a
                        // long array.
                        Helpers.CastJavascriptFunction<long[]>(onDiscardKeyFrameRequestCallback)(synchronizationSources);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Could not raise VideoStream.OnDiscardKeyFrameRequest.", ex);
                }
            };

            _stream.OnDiscardBitrateRequest += (bitrateRequest) =>
            {
                try
                {
                    object onDiscardBitrateRequestCallback = _onDiscardBitrateRequestCallback;
                    if (onDiscardBitrateRequestCallback != null)
                    {
                        Helpers.CastJavascriptFunction<string>(onDiscardBitrateRequestCallback)(VALMEBEX.LiveSwitch.BitrateRequest.ToJson(bitrateRequest));
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Could not raise VideoStream.OnDiscardBitrateRequest.", ex);
                }
            };

            _stream.OnDiscardBitrateNotification += (bitrateNotification) =>
            {
                try
                {
                    object onDiscardBitrateNotificationCallback = _onDiscardBitrateNotificationCallback;
                    if (onDiscardBitrateNotificationCallback != null)
                    {
                        Helpers.CastJavascriptFunction<string>(onDiscardBitrateNotificationCallback)(VALMEBEX.LiveSwitch.BitrateNotification.ToJson(bitrateNotification));
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Could not raise VideoStream.OnDiscardBitrateNotification.", ex);
                }
            };
        }

        /// <summary>
        /// Only stores the callback; the subscription made in Initialize picks it up on the next
        /// event, and null silences it.
        /// </summary>
        public void SetOnDirectionChange(object callback)
        {
            _onDirectionChangeCallback = callback;
        }

        public void SetOnStateChange(object callback)
        {
            _onStateChangeCallback = callback;
        }

        public string[] GetPreferredCodecs()
        {
            return _stream.PreferredCodecs;
        }
        public void SetPreferredCodecs(string[] names)
        {
            _stream.PreferredCodecs = names;
        }

        /// <summary>
        /// Codec state can be queried and set by name, alongside the fixed VP8, VP9, H.264 and
        /// H.265 accessors below.
        /// </summary>
        public bool GetCodecDisabled(string name)
        {
            return _stream.GetCodecDisabled(name);
        }
        public void SetCodecDisabled(string name, bool disabled)
        {
            _stream.SetCodecDisabled(name, disabled);
        }

        public bool GetVp8Disabled()
        {
            return _stream.Vp8Disabled;
        }
        public bool GetVp9Disabled()
        {
            return _stream.Vp9Disabled;
        }
        public bool GetH264Disabled()
        {
            return _stream.H264Disabled;
        }
        public bool GetH265Disabled()
        {
            return _stream.H265Disabled;
        }

        public void SetVp8Disabled(bool value)
        {
            _stream.Vp8Disabled = value;
        }
        public void SetVp9Disabled(bool value)
        {
            _stream.Vp9Disabled = value;
        }
        public void SetH264Disabled(bool value)
        {
            _stream.H264Disabled = value;
        }
        public void SetH265Disabled(bool value)
        {
            _stream.H265Disabled = value;
        }

        public string GetRemoteEncoding()
        {
            return EncodingInfo.ToJson(_stream.RemoteEncoding);
        }
        /// <summary>
        /// The JSON string is parsed with EncodingInfo.FromJson before being assigned.
        /// </summary>
        public void SetRemoteEncoding(string remoteEncodingJson)
        {
            _stream.RemoteEncoding = EncodingInfo.FromJson(remoteEncodingJson);
        }

        public int GetSimulcastMode()
        {
            return (int)_stream.SimulcastMode;
        }
        public void SetSimulcastMode(int simulcastMode)
        {
            // The integer is cast straight to SimulcastMode.
            _stream.SimulcastMode = (VALMEBEX.LiveSwitch.SimulcastMode)simulcastMode;
        }

        /// <summary>
        /// Stream info and both transport infos are returned as JSON strings built by their own
        /// ToJson helpers.
        /// </summary>
        public string GetInfo()
        {
            return MediaStreamInfo.ToJson(_stream.Info);
        }
        public string GetTransportInfo()
        {
            return TransportInfo.ToJson(_stream.TransportInfo);
        }
        public string GetControlTransportInfo()
        {
            return TransportInfo.ToJson(_stream.ControlTransportInfo);
        }

        public string GetLocalCanonicalName()
        {
            return _stream.LocalCanonicalName;
        }

        public string GetRemoteCanonicalName()
        {
            return _stream.RemoteCanonicalName;
        }

        /// <summary>
        /// Like the other setters, the encoding callbacks take effect for events raised after the
        /// call and receive the encoding as a JSON string.
        /// </summary>
        public void SetOnLocalEncodingDisabled(object callback)
        {
            _onLocalEncodingDisabledCallback = callback;
        }

        public void SetOnLocalEncodingEnabled(object callback)
        {
            _onLocalEncodingEnabledCallback = callback;
        }

        public void SetOnDiscardKeyFrameRequest(object callback)
        {
            _onDiscardKeyFrameRequestCallback = callback;
        }

        public void SetOnDiscardBitrateRequest(object callback)
        {
            _onDiscardBitrateRequestCallback = callback;
        }

        public void SetOnDiscardBitrateNotification(object callback)
        {
            _onDiscardBitrateNotificationCallback = callback;
        }

        /// <summary>
        /// Forwards the source list to the stream unchanged; nothing is returned to script.
        /// </summary>
        public void RaiseKeyFrameRequest(long[] synchronizationSources)
        {
            _stream.RaiseKeyFrameRequest(synchronizationSources);
        }

        /// <summary>
        /// The request arrives as JSON and is parsed by BitrateRequest.FromJson; the stream's
        /// boolean result is returned unchanged.
        /// </summary>
        public bool RaiseBitrateRequest(string bitrateRequestJson)
        {
            return _stream.RaiseBitrateRequest(BitrateRequest.FromJson(bitrateRequestJson));
        }

        public bool RaiseBitrateNotification(string bitrateNotificationJson)
        {
            // Same shape as RaiseBitrateRequest, using BitrateNotification.FromJson.
            return _stream.RaiseBitrateNotification(BitrateNotification.FromJson(bitrateNotificationJson));
        }

        public bool GetRemoteMuted()
        {
            return _stream.RemoteMuted;
        }
        public void SetRemoteMuted(bool value)
        {
            _stream.RemoteMuted = value;
        }
    }
}
