/*
 * Exposes an AudioStream to the hosting page through COM. The page passes integer handles, JSON
 * strings, plain ints for enums and script callback objects, and each method converts these and
 * forwards them to the stream. Initialize must come first, since it creates the stream that every
 * other member reads. The SetOn methods only store a callback object, and the handlers Initialize
 * attaches read that field each time an event fires. Callbacks can therefore be set, replaced or
 * cleared with null at any time, before or after Initialize.
 */
using System;
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX
{
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [ProgId("fm.liveswitch.AudioStream")]
    [Guid(PluginConstants.PluginAudioStream)]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IPluginAudioStream))]
    public class PluginAudioStream : PluginMediaStream, IPluginAudioStream
    {
        /// <summary>
        /// Null until Initialize runs; every accessor below dereferences it without a check.
        /// </summary>
        private AudioStream _stream;
        /// <summary>
        /// Script callback objects, one per stream event; while a field is null, that event is not
        /// passed on to the page.
        /// </summary>
        private object _onDirectionChangeCallback;
        private object _onStateChangeCallback;
        private object _onReceiveDtmfToneCallback;
        private object _onReceiveDtmfToneChangeCallback;
        private object _onSendDtmfToneCallback;
        private object _onSendDtmfToneChangeCallback;
        private object _onLocalEncodingDisabledCallback;
        private object _onLocalEncodingEnabledCallback;
        private object _onDiscardBitrateRequestCallback;
        private object _onDiscardBitrateNotificationCallback;
        public bool GetLocalReceive() {
            return _stream.LocalReceive;
        }

        /// <summary>
        /// Only the local direction flags can be set here; RemoteReceive and RemoteSend have
        /// getters only.
        /// </summary>
        public void SetLocalReceive(bool value) {
            _stream.LocalReceive = value;
        }

        public bool GetLocalSend() {
            return _stream.LocalSend;
        }

        public void SetLocalSend(bool value) {
            _stream.LocalSend = value;
        }

        public bool GetRemoteReceive() {
            return _stream.RemoteReceive;
        }

        public bool GetRemoteSend() {
            return _stream.RemoteSend;
        }

        /// <summary>
        /// Enum values reach the page as their underlying ints, and State and SimulcastMode are
        /// handled the same way.
        /// </summary>
        public int GetRemoteDirection() {
            return (int)_stream.RemoteDirection;
        }

        /// <summary>
        /// Hands the wrapped stream to the PluginMediaStream base as its Stream.
        /// </summary>
        public override Stream Stream {
            get { return _stream; }
        }

        public int GetLocalBandwidth() {
            return _stream.LocalBandwidth;
        }

        /// <summary>
        /// Bandwidth and bitrate values are passed to the stream unchanged, with no range check
        /// here.
        /// </summary>
        public void SetLocalBandwidth(int bandwidth) {
            _stream.LocalBandwidth = bandwidth;
        }

        public int GetRemoteBandwidth() {
            return _stream.RemoteBandwidth;
        }

        public int GetMaxSendBitrate() {
            return _stream.MaxSendBitrate;
        }

        public void SetMaxSendBitrate(int bitrate) {
            _stream.MaxSendBitrate = bitrate;
        }

        public int GetMaxReceiveBitrate() {
            return _stream.MaxReceiveBitrate;
        }

        public void SetMaxReceiveBitrate(int bitrate) {
            _stream.MaxReceiveBitrate = bitrate;
        }

        public bool GetInputMuted() {
            return _stream.InputMuted;
        }

        public void SetInputMuted(bool muted) {
            _stream.InputMuted = muted;
        }

        public bool GetOutputMuted() {
            return _stream.OutputMuted;
        }

        public void SetOutputMuted(bool muted) {
            _stream.OutputMuted = muted;
        }

        /// <summary>
        /// A handle of 0 builds the stream with a null track on that side. Any other value must be
        /// a handle registered through Helpers for the matching plug-in media type. Otherwise
        /// CastHandle throws ArgumentException and no stream is created.
        /// </summary>
        public override void Initialize(int localMediaHandle, int remoteMediaHandle) {
            AudioTrack localTrack = null;
            if(localMediaHandle != 0) {
                localTrack = Helpers.CastHandle<PluginLocalMedia>(localMediaHandle).AudioTrack;
            }
            AudioTrack remoteTrack = null;
            if(remoteMediaHandle != 0) {
                remoteTrack = Helpers.CastHandle<PluginRemoteMedia>(remoteMediaHandle).AudioTrack;
            }
            // Handlers are attached right after construction, so events raised from then on reach
            // the stored callbacks.
            _stream = new AudioStream(localTrack, remoteTrack);
            _stream.OnDirectionChange += delegate () {
                // Each handler copies the field to a local before the null check, so the object
                // that was checked is the one that gets called even if the field changes
                // meanwhile. Exceptions from the page's function are logged and not thrown back
                // into the stream.
                try {
                    var callback = _onDirectionChangeCallback;
                    if(callback != null) {
                        Helpers.CastJavascriptFunction(callback)();							
                    }
                } catch(Exception ex) {
                    Log.Error("Could not raise AudioStream.onDirectionChange.", ex);
                }
            };
            _stream.OnStateChange += delegate () {
                try {
                    var callback = _onStateChangeCallback;
                    if(callback != null) {
                        // State is read at the moment the event fires and passed as its int value.
                        Helpers.CastJavascriptFunction<int>(callback)((int)_stream.State);							
                    }
                } catch(Exception ex) {
                    Log.Error("Could not raise AudioStream.OnStateChange.", ex);
                }
            };
            _stream.OnReceiveDtmfTone += delegate(Dtmf.Tone tone) {
                try {
                    var callback = _onReceiveDtmfToneCallback;
                    if(callback != null) {
                        // DTMF tones are passed as JSON produced by the tone's ToJson, and the
                        // encoding handlers below do the same with EncodingInfo.
                        Helpers.CastJavascriptFunction<string>(callback)(tone.ToJson());							
                    }
                } catch(Exception ex) {
                    Log.Error("Could not raise AudioStream.OnReceiveDtmfTone.", ex);
                }
            };
            _stream.OnReceiveDtmfToneChange += delegate (Dtmf.Tone tone) {
                try {
                    var callback = _onReceiveDtmfToneChangeCallback;
                    if(callback != null) {
                        Helpers.CastJavascriptFunction<string>(callback)(tone.ToJson());							
                    }
                } catch(Exception ex) {
                    Log.Error("Could not raise AudioStream.OnReceiveDtmfToneChange.", ex);
                }
            };
            _stream.OnSendDtmfTone += delegate (Dtmf.Tone tone) {
                try {
                    var callback = _onSendDtmfToneCallback;
                    if(callback != null) {
                        Helpers.CastJavascriptFunction<string>(callback)(tone.ToJson());							
                    }
                } catch(Exception ex) {
                    Log.Error("Could not raise AudioStream.OnSendDtmfTone.", ex);
                }
            };
            _stream.OnSendDtmfToneChange += delegate (Dtmf.Tone tone) {
                try {
                    var callback = _onSendDtmfToneChangeCallback;
                    if(callback != null) {
                        Helpers.CastJavascriptFunction<string>(callback)(tone.ToJson());							
                    }
                } catch(Exception ex) {
                    Log.Error("Could not raise AudioStream.OnSendDtmfToneChange.", ex);
                }
            };
            _stream.OnLocalEncodingDisabled += delegate (EncodingInfo encoding) {
                try {
                    var callback = _onLocalEncodingDisabledCallback;
                    if(callback != null) {
                        Helpers.CastJavascriptFunction<string>(callback)(encoding.ToJson());							
                    }
                } catch(Exception ex) {
                    Log.Error("Could not raise AudioStream.OnLocalEncodingDisabled.", ex);
                }
            };
            _stream.OnLocalEncodingEnabled += delegate (EncodingInfo encoding) {
                try {
                    var callback = _onLocalEncodingEnabledCallback;
                    if(callback != null) {
                        Helpers.CastJavascriptFunction<string>(callback)(encoding.ToJson());							
                    }
                } catch(Exception ex) {
                    Log.Error("Could not raise AudioStream.OnLocalEncodingEnabled.", ex);
                }
            };
            _stream.OnDiscardBitrateRequest += delegate (BitrateRequest bitrateRequest) {
                try {
                    var callback = _onDiscardBitrateRequestCallback;
                    if(callback != null) {
                        // Bitrate requests and notifications use the static ToJson of their type
                        // instead of an instance method.
                        Helpers.CastJavascriptFunction<string>(callback)(BitrateRequest.ToJson(bitrateRequest));							
                    }
                } catch(Exception ex) {
                    Log.Error("Could not raise AudioStream.OnDiscardBitrateRequest.", ex);
                }
            };
            _stream.OnDiscardBitrateNotification += delegate (BitrateNotification bitrateNotification) {
                try {
                    var callback = _onDiscardBitrateNotificationCallback;
                    if(callback != null) {
                        Helpers.CastJavascriptFunction<string>(callback)(BitrateNotification.ToJson(bitrateNotification));							
                    }
                } catch(Exception ex) {
                    Log.Error("Could not raise AudioStream.OnDiscardBitrateNotification.", ex);
                }
            };
        }

		/// <summary>
		/// Storing the callback is all these setters do; the handlers attached in Initialize pick
		/// it up on the next event.
		/// </summary>
		public void SetOnDirectionChange(object callback) {
			_onDirectionChangeCallback = callback;
		}

		public void SetOnStateChange(object callback) {
			_onStateChangeCallback = callback;
		}

		public void SetOnReceiveDtmfTone(object callback) {
			_onReceiveDtmfToneCallback = callback;
		}

		public void SetOnReceiveDtmfToneChange(object callback) {
			_onReceiveDtmfToneChangeCallback = callback;
		}

		public void SetOnSendDtmfTone(object callback) {
			_onSendDtmfToneCallback = callback;
		}

		public void SetOnSendDtmfToneChange(object callback) {
			_onSendDtmfToneChangeCallback = callback;
		}

		/// <summary>
		/// The JSON is parsed into a Dtmf.Tone and the stream's boolean result is returned as is;
		/// InsertDtmfTones takes a JSON array instead.
		/// </summary>
		public bool InsertDtmfTone(string dtmfToneJson) {
			return _stream.InsertDtmfTone(Dtmf.Tone.FromJson(dtmfToneJson));
		}

		public bool InsertDtmfTones(string dtmfTonesJson) {
			return _stream.InsertDtmfTones(Dtmf.Tone.FromJsonArray(dtmfTonesJson));
		}

		public string[] GetPreferredCodecs() {
			return _stream.PreferredCodecs;
		}

		public void SetPreferredCodecs(string[] names) {
			_stream.PreferredCodecs = names;
		}

        /// <summary>
        /// Takes any codec name, while the properties below address Opus, G722, PCMU and PCMA
        /// directly.
        /// </summary>
        public bool GetCodecDisabled(string name)
        {
			return _stream.GetCodecDisabled(name);
		}

        public void SetCodecDisabled(string name, bool disabled)
        {
			_stream.SetCodecDisabled(name, disabled);
		}

		public bool GetOpusDisabled() {
			return _stream.OpusDisabled;
		}

		public bool GetG722Disabled() {
			return _stream.G722Disabled;
		}

		public bool GetPcmuDisabled() {
			return _stream.PcmuDisabled;
		}

		public bool GetPcmaDisabled() {
			return _stream.PcmaDisabled;
		}

		public void SetOpusDisabled(bool value) {
			_stream.OpusDisabled = value;
		}

		public void SetG722Disabled(bool value) {
			_stream.G722Disabled = value;
		}

		public void SetPcmuDisabled(bool value) {
			_stream.PcmuDisabled = value;
		}

		public void SetPcmaDisabled(bool value) {
			_stream.PcmaDisabled = value;
		}

		public string GetRemoteEncoding() {
			return EncodingInfo.ToJson(_stream.RemoteEncoding);
		}

		/// <summary>
		/// Parses the JSON with EncodingInfo.FromJson; GetRemoteEncoding serializes it back with
		/// the static EncodingInfo.ToJson.
		/// </summary>
		public void SetRemoteEncoding(string remoteEncodingJson) {
			_stream.RemoteEncoding = EncodingInfo.FromJson(remoteEncodingJson);
		}

		public int GetSimulcastMode() {
			return (int)_stream.SimulcastMode;
		}

		/// <summary>
		/// The int is cast straight to SimulcastMode with no range check, so the page must send the
		/// enum's numeric values.
		/// </summary>
		public void SetSimulcastMode(int simulcastMode) {
			_stream.SimulcastMode = (SimulcastMode)simulcastMode;
		}

		/// <summary>
		/// Info, TransportInfo and ControlTransportInfo are returned as JSON strings built by their
		/// types' static ToJson.
		/// </summary>
		public string GetInfo() {
			return MediaStreamInfo.ToJson(_stream.Info);
		}

		public string GetTransportInfo() {
			return TransportInfo.ToJson(_stream.TransportInfo);
		}

		public string GetControlTransportInfo() {
			return TransportInfo.ToJson(_stream.ControlTransportInfo);
		}

		public string GetLocalCanonicalName() {
			return _stream.LocalCanonicalName;
		}

		public string GetRemoteCanonicalName() {
			return _stream.RemoteCanonicalName;
		}

		public void SetOnLocalEncodingDisabled(object callback) {
			_onLocalEncodingDisabledCallback = callback;
		}

		public void SetOnLocalEncodingEnabled(object callback) {
			_onLocalEncodingEnabledCallback = callback;
		}

		public void SetOnDiscardBitrateRequest(object callback) {
			_onDiscardBitrateRequestCallback = callback;
		}

		public void SetOnDiscardBitrateNotification(object callback) {
			_onDiscardBitrateNotificationCallback = callback;
		}

		/// <summary>
		/// Parses the JSON into a BitrateRequest and returns the stream's result;
		/// RaiseBitrateNotification does the same for BitrateNotification.
		/// </summary>
		public bool RaiseBitrateRequest(string bitrateRequestJson) {
			return _stream.RaiseBitrateRequest(BitrateRequest.FromJson(bitrateRequestJson));
		}

		public bool RaiseBitrateNotification(string bitrateNotificationJson) {
			return _stream.RaiseBitrateNotification(BitrateNotification.FromJson(bitrateNotificationJson));
		}

		public bool GetRemoteMuted() {
			return _stream.RemoteMuted;
		}

		public void SetRemoteMuted(bool value) {
			_stream.RemoteMuted = value;
		}
	}
}
