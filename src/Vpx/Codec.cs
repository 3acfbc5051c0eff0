namespace VALMEBEX.LiveSwitch.Vpx {
    /// <summary>
    /// The libvpx codec interface an encoder or decoder uses.
    /// </summary>
    public enum Codec {
        Vp8,
        Vp9
    }
}
