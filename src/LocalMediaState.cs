namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// The states local media goes through.
    /// </summary>
    public enum LocalMediaState {
        New,
        Starting,
        Started,
        Stopping,
        Stopped,
        Destroyed
    }
}
