using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX {

    /// <summary>
    /// What a web page's script calls on PluginLoader.
    /// </summary>
    [ComVisible(true), Guid(PluginConstants.IPluginLoader), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPluginLoader {
        int GetHandle();
        bool GetIsLoaded();
    }
}
