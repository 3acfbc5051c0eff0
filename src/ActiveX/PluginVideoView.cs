/*
 * Windows Forms control exposed to COM script as a video view. It pins itself with a handle so
 * script can pass it by integer to RemoteMedia.AttachView, which assigns the renderer's
 * PictureBoxSink to Sink. The Sink setter moves the video-resize subscription to the new sink's
 * view and raises the script's resize callback from it. Size, mirror and scale accessors use the
 * sink when one is attached and fall back to defaults otherwise. IObjectSafety is answered with
 * the same logic as PluginObject.
 */
using VALMEBEX.LiveSwitch.WinForms;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VALMEBEX.LiveSwitch.ActiveX
{
    [Guid(PluginConstants.PluginVideoViewClassId)]
    [ProgId("fm.liveswitch.VideoView")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IUserControl))]
    public class PluginVideoView : Control, IUserControl, IObjectSafety
    {
        private ObjectSafetyOptions m_options = ObjectSafetyOptions.DefaultSafetyFlags;
        private int m_enabled;
        private object _onVideoResize;

        public PluginVideoView()
        {
            _handle = Helpers.AllocHandle(this);
        }

        public bool GetIsLoaded()
        {
            return true;
        }

        public PictureBoxSink Sink
        {
            get
            {
                return _Sink;
            }
            set
            {
                // The identity check stops the same sink from being subscribed twice. The old view
                // is unsubscribed first, so only the current sink raises resize callbacks.
                if (_Sink != value)
                {
                    if (_Sink != null)
                    {
                        _Sink.View.OnVideoResize -= View_OnVideoResize;
                    }
                    _Sink = value;
                    if (_Sink != null)
                    {
                        _Sink.View.OnVideoResize += View_OnVideoResize;
                    }
                }
            }
        }

        void View_OnVideoResize()
        {
            try
            {
                // Read into a local once so the null check and the call see the same callback;
                // errors from script are logged, not rethrown.
                object onVideoResize = _onVideoResize;
                if (onVideoResize != null)
                {
                    Helpers.CastJavascriptFunction(onVideoResize)();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Could not raise PluginVideoView.onVideoResize.", ex);
            }
        }

        [ComVisible(true)]
        public int GetHandle()
        {
            return (int)GCHandle.ToIntPtr(_handle);
        }

        private PictureBoxSink _Sink;
        private GCHandle _handle;

        /// <summary>
        /// Frees the handle allocated in the constructor before the base control is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Helpers.FreeHandle(_handle);
            base.Dispose(disposing);
        }

        [ComVisible(true)]
        public int GetWidth()
        {
            return Width;
        }

        [ComVisible(true)]
        public int GetHeight()
        {
            return Height;
        }

        public int GetInterfaceSafetyOptions(ref Guid riid,
            out int pdwSupportedOptions, out int pdwEnabledOptions)
        {
            // all supported
            pdwSupportedOptions = (int)m_options;

            // those the host has enabled
            pdwEnabledOptions = m_enabled;

            // success
            return 0;
        }

        public int SetInterfaceSafetyOptions(ref Guid riid,
            int dwOptionSetMask, int dwEnabledOptions)
        {
            // an option that is not supported cannot be set: E_FAIL
            if ((dwOptionSetMask & ~(int)m_options) != 0)
            {
                return unchecked((int)0x80004005);
            }
            // Only bits in the mask change, with the same arithmetic as
            // PluginObject.SetInterfaceSafetyOptions.
            m_enabled = (m_enabled & ~dwOptionSetMask) | (dwOptionSetMask & dwEnabledOptions);

            // return success
            return 0;
        }

        public void SetOnVideoResize(object callback)
        {
            _onVideoResize = callback;
        }

        /// <summary>
        /// With no sink attached there is no video, so 0 is returned; GetVideoHeight behaves the
        /// same way.
        /// </summary>
        public int GetVideoWidth()
        {
            if (Sink != null)
            {
                return Sink.View.VideoWidth;
            }

            return 0;
        }

        public int GetVideoHeight()
        {
            if (Sink != null)
            {
                return Sink.View.VideoHeight;
            }

            return 0;
        }

        public bool GetViewMirror()
        {
            // Reports false when no sink is attached.
            return Sink != null && Sink.ViewMirror;
        }
        public void SetViewMirror(bool viewMirror)
        {
            if (Sink != null)
            {
                Sink.ViewMirror = viewMirror;
            }
        }

        /// <summary>
        /// Contain is reported when there is no sink, matching the scale RemoteMedia.CreateViewSink
        /// gives new sinks.
        /// </summary>
        public int GetViewScale()
        {
            if (Sink != null)
            {
                return (int)Sink.ViewScale;
            }

            return (int)LayoutScale.Contain;
        }
        /// <summary>
        /// Without a sink the value is dropped, so a scale set before a view is attached does not
        /// persist.
        /// </summary>
        public void SetViewScale(int viewScale)
        {
            if (Sink != null)
            {
                Sink.ViewScale = (LayoutScale)viewScale;
            }
        }
    }
}
