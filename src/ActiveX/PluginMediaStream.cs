/*
 * Abstract stream wrapper whose Initialize takes integer handles to local and remote media.
 */
namespace VALMEBEX.LiveSwitch.ActiveX
{
    public abstract class PluginMediaStream : PluginStream
    {
        public abstract void Initialize(int localMediaHandle, int remoteMediaHandle);
    }
}
