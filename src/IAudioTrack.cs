namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// A track of audio elements, as local and remote media expose it.
    /// </summary>
    public interface IAudioTrack {
    }
}
