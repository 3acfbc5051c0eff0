/*
 * Exposes local capture to script by name through IDispatch. Script initializes it with three
 * flags, attaches a view by that view's handle, and starts and stops it with promise objects.
 * Device lists, frame grabs and input changes also answer through promises, and events come back
 * through callback setters. Encodings travel as JSON strings, while simulcast settings are plain
 * numbers.
 */
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX {

    /// <summary>
    /// What a web page's script calls on PluginLocalMedia.
    /// </summary>
    [ComVisible(true), Guid(PluginConstants.IPluginLocalMedia), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPluginLocalMedia {
        /// <summary>
        /// The value that audio and video streams take in their Initialize as the local media.
        /// </summary>
        int GetHandle();
        string GetId();
        void SetId(string id);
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
        /// The flags are disable audio, disable video and screen share; the host passes false for
        /// all three.
        /// </summary>
        void Initialize(bool disableAudio, bool disableVideo, bool isScreenShare);
        int GetState();
        /// <summary>
        /// Takes the GetHandle value of a PluginVideoView.
        /// </summary>
        void AttachView(int viewHandle);
        /// <summary>
        /// In the host, Start is called before any stream is created, and its resolve only logs.
        /// </summary>
        void Start(object javascriptPromise);
        void Stop(object javascriptPromise);
        void GetAudioSourceInputs(object javascriptPromise);
        void GetVideoSourceInputs(object javascriptPromise);
        string GetAudioSourceInput();
        void SetAudioSourceInput(string value);
        string GetVideoSourceInput();
        void SetVideoSourceInput(string value);
        /// <summary>
        /// Unlike the other promise methods, these two take the promise first and the value second.
        /// </summary>
        void ChangeAudioSourceInput(object javascriptPromise, string audioSourceInput);
        void ChangeVideoSourceInput(object javascriptPromise, string videoSourceInput);
        void SetOnAudioStarted(object callback);
        void SetOnVideoStarted(object callback);
        void SetOnAudioStopped(object callback);
        void SetOnVideoStopped(object callback);
        string GetAudioEncoding();
        string GetAudioEncodings();
        void SetAudioEncodings(string valueJson);
        string GetVideoEncoding();
        string GetVideoEncodings();
        void SetVideoEncodings(string valueJson);
        bool GetAudioSimulcastDisabled();
        void SetAudioSimulcastDisabled(bool value);
        int GetAudioSimulcastEncodingCount();
        void SetAudioSimulcastEncodingCount(int value);
        int GetAudioSimulcastPreferredBitrate();
        void SetAudioSimulcastPreferredBitrate(int value);
        bool GetVideoSimulcastDisabled();
        void SetVideoSimulcastDisabled(bool value);
        int GetVideoSimulcastEncodingCount();
        void SetVideoSimulcastEncodingCount(int value);
        int GetVideoSimulcastPreferredBitrate();
        void SetVideoSimulcastPreferredBitrate(int value);
        double GetVideoSimulcastBitsPerPixel();
        void SetVideoSimulcastBitsPerPixel(double value);
        int GetVideoSimulcastDegradationPreference();
        void SetVideoSimulcastDegradationPreference(int value);
    }
}
