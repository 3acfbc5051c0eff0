/*
 * Exposes a media object to script through getter and setter methods that forward to the abstract
 * Media property a subclass supplies. Initialize must be called with that media before any event
 * callbacks work. It subscribes once to the audio-destroyed and video-destroyed events, while the
 * audio-level and video-size subscriptions are added or removed by their setters. Script callbacks
 * are held as plain objects and read when an event fires, then made callable by
 * Helpers.CastJavascriptFunction. Asynchronous results reach script by resolving or rejecting a
 * promise object passed in.
 */
using System;
using VALMEBEX.LiveSwitch.WinForms;

namespace VALMEBEX.LiveSwitch.ActiveX
{
    public abstract class PluginMedia<TMedia, TAudioTrack, TVideoTrack> : PluginObject
        where TMedia : IMedia<TAudioTrack, TVideoTrack>
        where TAudioTrack : IAudioTrack
        where TVideoTrack : IVideoTrack
    {
        /// <summary>
        /// Script callbacks kept as untyped objects, with null meaning no callback; each handler
        /// reads its field afresh every time its event fires.
        /// </summary>
        private object _OnAudioLevel;
        private object _OnVideoSize;
        private object _OnAudioDestroyed;
        private object _OnVideoDestroyed;

        /// <summary>
        /// Supplied by the subclass; every forwarding method below dereferences it, so it must be
        /// set before any of them is called.
        /// </summary>
        public abstract TMedia Media
        {
            get;
        }

        // METHODS

        public string GetId()
        {
            return Media.Id;
        }

        public void SetId(string id)
        {
            Media.Id = id;
        }

        /// <summary>
        /// These handlers are subscribed once here rather than in the setters because they look up
        /// the current callback field on each event. SetOnAudioDestroyed and SetOnVideoDestroyed
        /// can therefore change or clear the callback without resubscribing.
        /// </summary>
        protected void Initialize(TMedia media)
        {
            media.OnAudioDestroyed += () =>
            {
                try
                {
                    // Copied to a local so the null check and the call use the same value even if
                    // a setter replaces the field in between.
                    object onAudioDestroyed = _OnAudioDestroyed;
                    if (onAudioDestroyed != null)
                    {
                        Helpers.CastJavascriptFunction(onAudioDestroyed)();
                    }
                }
                catch (Exception ex)
                {
                    // Catching here keeps a failing cast or a script error from propagating back
                    // into the code that raised the event.
                    Log.Error("Could not raise Media.OnAudioDestroyed.", ex);
                }
            };

            media.OnVideoDestroyed += () =>
            {
                try
                {
                    object onVideoDestroyed = _OnVideoDestroyed;
                    if (onVideoDestroyed != null)
                    {
                        Helpers.CastJavascriptFunction(onVideoDestroyed)();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Could not raise Media.OnVideoDestroyed.", ex);
                }
            };
        }

        public void SetOnAudioLevel(object callback)
        {
            _OnAudioLevel = callback;
            // Removing before adding keeps exactly one subscription however many times a non-null
            // callback is set; with null the handler is detached and level events stop reaching
            // this object.
            if (callback == null)
            {
                Media.OnAudioLevel -= Media_OnAudioLevel;
            }
            else
            {
                Media.OnAudioLevel -= Media_OnAudioLevel;
                Media.OnAudioLevel += Media_OnAudioLevel;
            }
        }
        private void Media_OnAudioLevel(double level)
        {
            try
            {
                object onAudioLevel = _OnAudioLevel;
                if (onAudioLevel != null)
                {
                    Helpers.CastJavascriptFunction<double>(onAudioLevel)(level);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Could not raise Media.OnAudioLevel.", ex);
            }
        }

        public void SetOnVideoSize(object callback)
        {
            _OnVideoSize = callback;
            if (callback == null)
            {
                Media.OnVideoSize -= Media_OnVideoSize;
            }
            else
            {
                Media.OnVideoSize -= Media_OnVideoSize;
                Media.OnVideoSize += Media_OnVideoSize;
            }
        }
        void Media_OnVideoSize(Size size)
        {
            try
            {
                object onVideoSize = _OnVideoSize;
                if (onVideoSize != null)
                {
                    // The size crosses to script as a JSON string produced by Size.ToJson.
                    Helpers.CastJavascriptFunction<string>(onVideoSize)(size.ToJson());
                }
            }
            catch (Exception ex)
            {
                Log.Error("Could not raise Media.OnVideoSize.", ex);
            }
        }

        public void SetOnAudioDestroyed(object callback)
        {
            _OnAudioDestroyed = callback;
        }
        public void SetOnVideoDestroyed(object callback)
        {
            _OnVideoDestroyed = callback;
        }

        public double GetAudioVolume()
        {
            return Media.AudioVolume;
        }
        public void SetAudioVolume(double volume)
        {
            Media.AudioVolume = volume;
        }

        public double GetAudioGain()
        {
            return Media.AudioGain;
        }
        public void SetAudioGain(double gain)
        {
            Media.AudioGain = gain;
        }

        public bool GetAudioMuted()
        {
            return Media.AudioMuted;
        }
        public void SetAudioMuted(bool muted)
        {
            Media.AudioMuted = muted;
        }

        public bool GetVideoMuted()
        {
            return Media.VideoMuted;
        }
        public void SetVideoMuted(bool muted)
        {
            Media.VideoMuted = muted;
        }

        public string GetVideoSize()
        {
            return Media.VideoSize.ToJson();
        }

        /// <summary>
        /// The grabbed frame is converted to RGBA and serialised to JSON before the promise is
        /// resolved; a failure rejects the promise with the exception.
        /// </summary>
        public void GrabVideoFrame(object javascriptPromise)
        {
            var promise = Helpers.CastJavascriptPromise<object>(javascriptPromise);
            Media.GrabVideoFrame()
                .Then(videoBuffer =>
                {
                    promise.Resolve(videoBuffer.Convert(VideoFormat.Rgba).ToJson());
                },
                ex =>
                {
                    promise.Reject(ex);
                });
        }

        /// <summary>
        /// The media is destroyed first, then the handle allocated by PluginObject's constructor is
        /// released through Helpers.FreeHandle.
        /// </summary>
        public void Destroy()
        {
            Media.Destroy();
            Helpers.FreeHandle(GCHandle);
        }

        // PROPERTIES

        internal TAudioTrack AudioTrack
        {
            get
            {
                return Media.AudioTrack;
            }
        }

        internal TAudioTrack[] AudioTracks
        {
            get
            {
                return Media.AudioTracks;
            }
        }

        internal TVideoTrack VideoTrack
        {
            get
            {
                return Media.VideoTrack;
            }
        }

        internal TVideoTrack[] VideoTracks
        {
            get
            {
                return Media.VideoTracks;
            }
        }
    }
}
