using System;

namespace VALMEBEX.LiveSwitch.ActiveX {

    /// <summary>
    /// The options of IObjectSafety (the INTERFACESAFE_* and INTERFACE_USES_* flags).
    /// </summary>
    [Flags]
    public enum ObjectSafetyOptions {
        InterfaceSafeForUntrustedCaller = 0x00000001,
        InterfaceSafeForUntrustedData = 0x00000002,
        InterfaceUsesDispex = 0x00000004,
        InterfaceUsesSecurityManager = 0x00000008,
        /// <summary>Safe for scripting and for untrusted data.</summary>
        DefaultSafetyFlags = InterfaceSafeForUntrustedCaller | InterfaceSafeForUntrustedData
    }
}
