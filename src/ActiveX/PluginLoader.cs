/*
 * Lets script check that the plugin can be created: any instance reports loaded as true.
 */
using System.Runtime.InteropServices;

namespace VALMEBEX.LiveSwitch.ActiveX
{
    [ProgId("fm.liveswitch.Loader"), ClassInterface(ClassInterfaceType.None), Guid(PluginConstants.PluginLoaderClassId), ComVisible(true), ComDefaultInterface(typeof(IPluginLoader))]
    public class PluginLoader : PluginObject, IPluginLoader
    {
        public bool GetIsLoaded()
        {
            return true;
        }
    }
}
