/*
 * Exposes local capture media to the hosting page through COM. Initialize creates an AecContext,
 * builds either screen-share or camera media with it, hands that media to the PluginMedia base and
 * attaches the start and stop handlers. Every other member uses that media, so Initialize must run
 * first. Asynchronous calls take a script promise, which Helpers.CastJavascriptPromise wraps and
 * which is settled when the library's promise completes. Source inputs and encodings cross as JSON
 * strings, and enums cross as ints.
 */
using System;
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX
{
    [ProgId("fm.liveswitch.LocalMedia"), ClassInterface(ClassInterfaceType.None), Guid(PluginConstants.PluginLocalMedia), ComVisible(true), ComDefaultInterface(typeof(IPluginLocalMedia))]
    public class PluginLocalMedia : PluginMedia<LocalMedia, AudioTrack, VideoTrack>, IPluginLocalMedia
    {
        /// <summary>
        /// Static and replaced by every Initialize, so it holds the context of the most recently
        /// initialized instance for any code in the assembly that reads it.
        /// </summary>
        internal static AecContext AecContext { get; private set; }

        /// <summary>
        /// Null until Initialize runs; Media exposes it, so Media is null before then too.
        /// </summary>
        private LocalMedia _localMedia;

        public override LocalMedia Media
        {
            get
            {
                return _localMedia;
            }
        }

        /// <summary>
        /// Script callbacks for the media's start and stop events, stored by the SetOn methods and
        /// read each time an event fires; while a field is null, that event is skipped.
        /// </summary>
        private object _OnAudioStarted;
        private object _OnAudioStopped;
        private object _OnVideoStarted;
        private object _OnVideoStopped;

        /// <summary>
        /// isScreenShare picks LocalScreenMedia over LocalCameraMedia, and both receive the same
        /// new AecContext that is also stored in the static property.
        /// </summary>
        public void Initialize(bool disableAudio, bool disableVideo, bool isScreenShare)
        {
            AecContext = new AecContext();
            if (isScreenShare)
            {
                _localMedia = new LocalScreenMedia(disableAudio, disableVideo, AecContext);
            }
            else
            {
                _localMedia = new LocalCameraMedia(disableAudio, disableVideo, AecContext);
            }
            Initialize(_localMedia);

            _localMedia.OnAudioStarted += () =>
            {
                // The field is read at event time, so a callback set after Initialize is used. An
                // exception from the page's function is logged rather than raised into the media.
                try
                {
                    if (_OnAudioStarted != null)
                    {
                        Helpers.CastJavascriptFunction(_OnAudioStarted).Invoke();
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Could not raise LocalMedia.OnAudioStarted.", e);
                }
            };

            _localMedia.OnAudioStopped += () =>
            {
                try
                {
                    if (_OnAudioStopped != null)
                    {
                        Helpers.CastJavascriptFunction(_OnAudioStopped).Invoke();
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Could not raise LocalMedia.OnAudioStopped.", e);
                }
            };

            _localMedia.OnVideoStarted += () =>
            {
                try
                {
                    if (_OnVideoStarted != null)
                    {
                        Helpers.CastJavascriptFunction(_OnVideoStarted).Invoke();
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Could not raise LocalMedia.OnVideoStarted.", e);
                }
            };

            _localMedia.OnVideoStopped += () =>
            {
                try
                {
                    if (_OnVideoStopped != null)
                    {
                        Helpers.CastJavascriptFunction(_OnVideoStopped).Invoke();
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Could not raise LocalMedia.OnVideoStopped.", e);
                }
            };
        }

        /// <summary>
        /// The media's state is returned as its enum's int value.
        /// </summary>
        public int GetState()
        {
            return (int)_localMedia.State;
        }

        /// <summary>
        /// The number must be a handle registered through Helpers for a PluginVideoView; otherwise
        /// CastHandle throws ArgumentException before anything is attached.
        /// </summary>
        public void AttachView(int viewHandle)
        {
            PluginVideoView view = Helpers.CastHandle<PluginVideoView>(viewHandle);
            _localMedia.AttachView(view);
        }

        /// <summary>
        /// Resolves the page's promise with null once the media has started. On failure it rejects
        /// the promise, which hands the script side only the exception's Message.
        /// </summary>
        public void Start(object javascriptPromise)
        {
            var promise = Helpers.CastJavascriptPromise<object>(javascriptPromise);

            _localMedia.Start().Then
            (
                lm => promise.Resolve(null),
                ex => promise.Reject(ex)
            );
        }

        public void Stop(object javascriptPromise)
        {
            var promise = Helpers.CastJavascriptPromise<object>(javascriptPromise);

            _localMedia.Stop().Then
            (
                lm => promise.Resolve(null),
                ex => promise.Reject(ex)
            );
        }

        /// <summary>
        /// Resolves with a JSON array string of the available inputs, built by
        /// SourceInput.ToJsonArray, rather than with a script array.
        /// </summary>
        public void GetAudioSourceInputs(object javascriptPromise)
        {
            var promise = Helpers.CastJavascriptPromise<object>(javascriptPromise);
            _localMedia.GetAudioSourceInputs().Then
                (
                    si => promise.Resolve(SourceInput.ToJsonArray(si)),
                    ex => promise.Reject(ex)
                );
        }

        public void GetVideoSourceInputs(object javascriptPromise)
        {
            var promise = Helpers.CastJavascriptPromise<object>(javascriptPromise);
            _localMedia.GetVideoSourceInputs().Then
                (
                    si => promise.Resolve(SourceInput.ToJsonArray(si)),
                    ex => promise.Reject(ex)
                );
        }

        /// <summary>
        /// Returns the current input as JSON. The setter below parses JSON with
        /// SourceInput.FromJson and assigns it directly, unlike ChangeAudioSourceInput, which goes
        /// through the media's asynchronous change and a promise.
        /// </summary>
        public string GetAudioSourceInput()
        {
            return SourceInput.ToJson(_localMedia.AudioSourceInput);
        }

        public void SetAudioSourceInput(string value)
        {
            _localMedia.AudioSourceInput = SourceInput.FromJson(value);
        }

        public string GetVideoSourceInput()
        {
            return SourceInput.ToJson(_localMedia.VideoSourceInput);
        }

        public void SetVideoSourceInput(string value)
        {
            _localMedia.VideoSourceInput = SourceInput.FromJson(value);
        }

        /// <summary>
        /// Parses the input JSON, asks the media to change to it and resolves the promise with null
        /// on success.
        /// </summary>
        public void ChangeAudioSourceInput(object javascriptPromise, string audioSourceInput)
        {
            var promise = Helpers.CastJavascriptPromise<object>(javascriptPromise);
            _localMedia.ChangeAudioSourceInput(SourceInput.FromJson(audioSourceInput)).Then
                (
                    o => promise.Resolve(null),
                    ex => promise.Reject(ex)
                );
        }

        public void ChangeVideoSourceInput(object javascriptPromise, string videoSourceInput)
        {
            var promise = Helpers.CastJavascriptPromise<object>(javascriptPromise);
            _localMedia.ChangeVideoSourceInput(SourceInput.FromJson(videoSourceInput)).Then
                (
                    o => promise.Resolve(null),
                    ex => promise.Reject(ex)
                );
        }

        /// <summary>
        /// Only stores the callback; the handlers attached in Initialize read it on the next event.
        /// </summary>
        public void SetOnAudioStarted(object callback)
        {
            _OnAudioStarted = callback;
        }

        public void SetOnVideoStarted(object callback)
        {
            _OnVideoStarted = callback;
        }

        public void SetOnAudioStopped(object callback)
        {
            _OnAudioStopped = callback;
        }

        public void SetOnVideoStopped(object callback)
        {
            _OnVideoStopped = callback;
        }

        /// <summary>
        /// Encodings cross as JSON: a single object for the current encoding and an array for the
        /// list, which the setter parses back with FromJsonArray.
        /// </summary>
        public string GetAudioEncoding()
        {
            return AudioEncodingConfig.ToJson(_localMedia.AudioEncoding);
        }

        public string GetAudioEncodings()
        {
            return AudioEncodingConfig.ToJsonArray(_localMedia.AudioEncodings);
        }

        public void SetAudioEncodings(string valueJson)
        {
            _localMedia.AudioEncodings = AudioEncodingConfig.FromJsonArray(valueJson);
        }

        public string GetVideoEncoding()
        {
            return VideoEncodingConfig.ToJson(_localMedia.VideoEncoding);
        }

        public string GetVideoEncodings()
        {
            return VideoEncodingConfig.ToJsonArray(_localMedia.VideoEncodings);
        }

        public void SetVideoEncodings(string valueJson)
        {
            _localMedia.VideoEncodings = VideoEncodingConfig.FromJsonArray(valueJson);
        }

        public bool GetAudioSimulcastDisabled()
        {
            return _localMedia.AudioSimulcastDisabled;
        }

        public void SetAudioSimulcastDisabled(bool value)
        {
            _localMedia.AudioSimulcastDisabled = value;
        }

        /// <summary>
        /// Simulcast counts, bitrates and bits per pixel are passed to the media unchanged, with no
        /// checks here.
        /// </summary>
        public int GetAudioSimulcastEncodingCount()
        {
            return _localMedia.AudioSimulcastEncodingCount;
        }

        public void SetAudioSimulcastEncodingCount(int value)
        {
            _localMedia.AudioSimulcastEncodingCount = value;
        }

        public int GetAudioSimulcastPreferredBitrate()
        {
            return _localMedia.AudioSimulcastPreferredBitrate;
        }

        public void SetAudioSimulcastPreferredBitrate(int value)
        {
            _localMedia.AudioSimulcastPreferredBitrate = value;
        }

        public bool GetVideoSimulcastDisabled()
        {
            return _localMedia.VideoSimulcastDisabled;
        }

        public void SetVideoSimulcastDisabled(bool value)
        {
            _localMedia.VideoSimulcastDisabled = value;
        }

        public int GetVideoSimulcastEncodingCount()
        {
            return _localMedia.VideoSimulcastEncodingCount;
        }

        public void SetVideoSimulcastEncodingCount(int value)
        {
            _localMedia.VideoSimulcastEncodingCount = value;
        }

        public int GetVideoSimulcastPreferredBitrate()
        {
            return _localMedia.VideoSimulcastPreferredBitrate;
        }

        public void SetVideoSimulcastPreferredBitrate(int value)
        {
            _localMedia.VideoSimulcastPreferredBitrate = value;
        }

        public double GetVideoSimulcastBitsPerPixel()
        {
            return _localMedia.VideoSimulcastBitsPerPixel;
        }

        public void SetVideoSimulcastBitsPerPixel(double value)
        {
            _localMedia.VideoSimulcastBitsPerPixel = value;
        }

        /// <summary>
        /// The degradation preference crosses as the enum's int, and the setter casts any int
        /// straight to VideoDegradationPreference.
        /// </summary>
        public int GetVideoSimulcastDegradationPreference()
        {
            return (int)_localMedia.VideoSimulcastDegradationPreference;
        }

        public void SetVideoSimulcastDegradationPreference(int value)
        {
            _localMedia.VideoSimulcastDegradationPreference = (VideoDegradationPreference)value;
        }
    }
}
