/*
 * COM-registered wrapper that lets script create and control remote media. Initialize builds a
 * RemoteMedia with the chosen audio and video flags, then hands it to the base class for event
 * wiring. Views are attached by integer handle and sink outputs are exchanged as JSON strings.
 * Asynchronous enumerations and changes report back by resolving or rejecting a script promise.
 */
using System;
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX
{
    [Guid(PluginConstants.PluginRemoteMedia)]
    [ProgId("fm.liveswitch.RemoteMedia")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IPluginRemoteMedia))]
    public class PluginRemoteMedia : PluginMedia<RemoteMedia, AudioTrack, VideoTrack>, IPluginRemoteMedia
    {
        /// <summary>
        /// Null until Initialize runs; Media and every member below depend on it.
        /// </summary>
        private RemoteMedia _remoteMedia;

        public override RemoteMedia Media
        {
            get
            {
                return _remoteMedia;
            }
        }

        public void Initialize(bool disableAudio, bool disableVideo)
        {
            // The AecContext comes from a static member of PluginLocalMedia rather than from a
            // parameter.
            _remoteMedia = new RemoteMedia(disableAudio, disableVideo, PluginLocalMedia.AecContext);
            Initialize(_remoteMedia);
        }

        public void AttachView(int viewHandle)
        {
            // The integer is a value from PluginVideoView.GetHandle, turned back into the view
            // object by Helpers.CastHandle.
            var pluginVideoView = Helpers.CastHandle<PluginVideoView>(viewHandle);
            _remoteMedia.AttachView(pluginVideoView);
        }

        public void GetAudioSinkOutputs(object javascriptPromise)
        {
            var promise = Helpers.CastJavascriptPromise<object>(javascriptPromise);
            _remoteMedia.GetAudioSinkOutputs()
                .Then(so =>
                {
                    // The whole list of outputs is returned to script as one JSON array string.
                    promise.Resolve(SinkOutput.ToJsonArray(so));
                },
                ex =>
                {
                    promise.Reject(ex);
                });
        }

        public void GetVideoSinkOutputs(object javascriptPromise)
        {
            var promise = Helpers.CastJavascriptPromise<object>(javascriptPromise);
            _remoteMedia.GetVideoSinkOutputs()
                .Then(so =>
                {
                    promise.Resolve(SinkOutput.ToJsonArray(so));
                },
                ex =>
                {
                    promise.Reject(ex);
                });
        }

        public string GetAudioSinkOutput()
        {
            return SinkOutput.ToJson(_remoteMedia.AudioSinkOutput);
        }
        public void SetAudioSinkOutput(string value)
        {
            // The JSON string is parsed by SinkOutput.FromJson before being assigned.
            _remoteMedia.AudioSinkOutput = SinkOutput.FromJson(value);
        }

        public string GetVideoSinkOutput()
        {
            return SinkOutput.ToJson(_remoteMedia.VideoSinkOutput);
        }
        public void SetVideoSinkOutput(string value)
        {
            _remoteMedia.VideoSinkOutput = SinkOutput.FromJson(value);
        }

        public void ChangeAudioSinkOutput(object javascriptPromise, string audioSinkOutput)
        {
            var promise = Helpers.CastJavascriptPromise<object>(javascriptPromise);
            _remoteMedia.ChangeAudioSinkOutput(SinkOutput.FromJson(audioSinkOutput))
                .Then(o =>
                {
                    // Success resolves with null, since only completion is reported; failure
                    // rejects with the exception.
                    promise.Resolve(null);
                },
                ex =>
                {
                    promise.Reject(ex);
                });
        }

        public void ChangeVideoSinkOutput(object javascriptPromise, string videoSinkOutput)
        {
            var promise = Helpers.CastJavascriptPromise<object>(javascriptPromise);
            _remoteMedia.ChangeVideoSinkOutput(SinkOutput.FromJson(videoSinkOutput))
                .Then(o =>
                {
                    promise.Resolve(null);
                },
                ex =>
                {
                    promise.Reject(ex);
                });
        }
    }
}
