/*
 * Exposes remote playback to script with the same handle, view, volume, mute and callback members
 * as local media, but it has output sinks in place of input sources and no start, stop or encoding
 * settings.
 */
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX {

    /// <summary>
    /// What a web page's script calls on PluginRemoteMedia.
    /// </summary>
    [ComVisible(true), Guid(PluginConstants.IPluginRemoteMedia), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPluginRemoteMedia {
        int GetHandle();
        string GetId();
        void SetId(string id);
        /// <summary>
        /// In the host the level arrives as the first callback argument and is printed to three
        /// decimals.
        /// </summary>
        void SetOnAudioLevel(object callback);
        void SetOnVideoSize(object callback);
        void SetOnAudioDestroyed(object callback);
        void SetOnVideoDestroyed(object callback);
        double GetAudioVolume();
        void SetAudioVolume(double volume);
        double GetAudioGain();
        void SetAudioGain(double gain);
        bool GetAudioMuted();
        void SetAudioMuted(bool muted);
        bool GetVideoMuted();
        void SetVideoMuted(bool muted);
        string GetVideoSize();
        void GrabVideoFrame(object javascriptPromise);
        void Destroy();
        /// <summary>
        /// Only two flags, disable audio and disable video; the host passes false for both.
        /// </summary>
        void Initialize(bool disableAudio, bool disableVideo);
        void AttachView(int viewHandle);
        void GetAudioSinkOutputs(object javascriptPromise);
        void GetVideoSinkOutputs(object javascriptPromise);
        string GetAudioSinkOutput();
        void SetAudioSinkOutput(string value);
        string GetVideoSinkOutput();
        void SetVideoSinkOutput(string value);
        /// <summary>
        /// Promise first and value second, as on local media.
        /// </summary>
        void ChangeAudioSinkOutput(object javascriptPromise, string audioSinkOutput);
        void ChangeVideoSinkOutput(object javascriptPromise, string videoSinkOutput);
    }
}
