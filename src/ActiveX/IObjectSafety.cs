using System;
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX {

    /// <summary>
    /// The standard COM object-safety interface: a host asks through it whether the object is
    /// safe for scripting and for data from untrusted sources. Both methods return an HRESULT.
    /// </summary>
    [ComImport, Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectSafety {
        [PreserveSig]
        int GetInterfaceSafetyOptions(ref Guid iid, out int pdwSupportedOptions, out int pdwEnabledOptions);

        [PreserveSig]
        int SetInterfaceSafetyOptions(ref Guid iid, int dwOptionSetMask, int dwEnabledOptions);
    }
}
