namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// A track of video elements, as local and remote media expose it.
    /// </summary>
    public interface IVideoTrack {
    }
}
