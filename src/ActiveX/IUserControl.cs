/*
 * Exposes the video view to script: its handle goes to a media object's AttachView, and it reports
 * its own size, the video size, and the mirror and scale settings.
 */
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX {

    /// <summary>
    /// What a web page's script calls on PluginVideoView.
    /// </summary>
    [ComVisible(true), Guid(PluginConstants.IUserControl), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IUserControl {
        bool GetIsLoaded();
        int GetHandle();
        int GetWidth();
        int GetHeight();
        /// <summary>
        /// A plain callback object, as for the media setters.
        /// </summary>
        void SetOnVideoResize(object callback);
        int GetVideoWidth();
        int GetVideoHeight();
        bool GetViewMirror();
        void SetViewMirror(bool viewMirror);
        int GetViewScale();
        void SetViewScale(int viewScale);
    }
}
