namespace VALMEBEX.LiveSwitch {

    /// <summary>
    /// A connection's stream. A media stream is an element (it takes the local track's frames and
    /// raises the remote ones) but never part of a track: tracks refuse it.
    /// </summary>
    public interface IStream {
    }
}
