/*
 * Base for script-facing plugin objects. Each instance pins itself with a handle from
 * Helpers.AllocHandle so script can pass it back as an integer. It also answers the IObjectSafety
 * queries a COM host makes, recording which of the supported options the host has enabled.
 */
using System;
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX
{
    public abstract class PluginObject : IObjectSafety
    {
        private ObjectSafetyOptions m_options = ObjectSafetyOptions.DefaultSafetyFlags;
        private int m_enabled;

        public PluginObject()
        {
            GCHandle = Helpers.AllocHandle(this);
        }

        /// <summary>
        /// Runs once, before the first instance of any subclass is created, so the trace provider
        /// is registered before any plugin object can log.
        /// </summary>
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

            // those the host has enabled
            pdwEnabledOptions = m_enabled;

            // success
            return 0;
        }

        public int SetInterfaceSafetyOptions(ref Guid iid,
            Int32 dwOptionSetMask, Int32 dwEnabledOptions)
        {
            // an option that is not supported cannot be set: E_FAIL
            if ((dwOptionSetMask & ~(int)m_options) != 0)
            {
                return unchecked((int)0x80004005);
            }
            // Only the bits in the mask change. For example, enabled 0b01, mask 0b10 and requested
            // 0b10 give (0b01 & ~0b10) | (0b10 & 0b10) = 0b11.
            m_enabled = (m_enabled & ~dwOptionSetMask) | (dwOptionSetMask & dwEnabledOptions);

            // return success
            return 0;
        }
    }
}
