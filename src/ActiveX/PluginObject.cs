using System;
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX
{
    public abstract class PluginObject : IObjectSafety
    {
        private ObjectSafetyOptions m_options = ObjectSafetyOptions.DefaultSafetyFlags;

        public PluginObject()
        {
            GCHandle = GCHandle.Alloc(this);
        }

        static PluginObject()
        {
            Log.RegisterProvider(new TraceLogProvider(LogLevel.Debug));
        }

        protected GCHandle GCHandle { get; private set; }

        public int GetHandle()
        {
            return (int)GCHandle.ToIntPtr(GCHandle);
        }

        public int GetInterfaceSafetyOptions(ref Guid iid,
            out Int32 pdwSupportedOptions, out Int32 pdwEnabledOptions)
        {
            // all supported
            pdwSupportedOptions = (int)m_options;

            // all enabled
            pdwEnabledOptions = (int)m_options;

            // success
            return 0;
        }

        public int SetInterfaceSafetyOptions(ref Guid iid,
            Int32 dwOptionSetMask, Int32 dwEnabledOptions)
        {
            // return success
            return 0;
        }
    }
}
